/*
 * Represents the differences found within one updated item as command objects whose ToString gives
 * a one-line description. The differences covered are a changed or reset field, an added or
 * removed version, and a changed template. Field commands carry the language and version they
 * apply to. The reset command formats that scope through UpdateFieldCommand.Where, so both kinds
 * of field command read the same way.
 */
using System;
using Sitecore.DevEx.Serialization.Client.Comparison;
using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Serialization.Client.Execution.Commands.ItemCommands
{
  /// <summary>
  /// One difference within an updated item; ToString describes it.
  /// </summary>
  public abstract class ItemCommand
  {
  }

  public class UpdateFieldCommand : ItemCommand
  {
    public UpdateFieldCommand(FieldComparisonResult fieldComparisonResult, string language, int? version)
    {
      FieldComparisonResult = fieldComparisonResult;
      Language = language;
      Version = version;
    }

    public string Language { get; }

    public int? Version { get; }

    internal FieldComparisonResult FieldComparisonResult { get; }

    /// <summary>
    /// Names the field by its hint, or by its braced GUID when the hint is null. The right-hand
    /// value comes before the arrow and the left-hand value after it. When the right field or its
    /// value is null, "(not set)" is shown instead, e.g. "Field Title (en #2): (not set) -&gt;
    /// Welcome".
    /// </summary>
    public override string ToString() =>
      $"Field {FieldComparisonResult.LeftField.NameHint ?? FieldComparisonResult.LeftField.FieldId.ToString("B")}{Where(Language, Version)}: {FieldComparisonResult.RightField?.Value ?? "(not set)"} -> {FieldComparisonResult.LeftField.Value}";

    /// <summary>
    /// Gives an empty string for a null language, " (en)" when only a language is given, and " (en
    /// #3)" when a version is given too. A version without a language is never shown.
    /// </summary>
    internal static string Where(string language, int? version) =>
      language == null ? string.Empty : $" ({language}{(version == null ? string.Empty : " #" + version)})";
  }

  public class ResetFieldCommand : ItemCommand
  {
    public ResetFieldCommand(IItemFieldValue existingFieldValue, string language, int? version)
    {
      ExistingFieldValue = existingFieldValue;
      Language = language;
      Version = version;
    }

    public IItemFieldValue ExistingFieldValue { get; }

    public string Language { get; }

    public int? Version { get; }

    public override string ToString() => $"Field {ExistingFieldValue.NameHint ?? ExistingFieldValue.FieldId.ToString("B")}{UpdateFieldCommand.Where(Language, Version)}: reset";
  }

  /// <summary>
  /// A version added to or removed from the item.
  /// </summary>
  public abstract class VersionCommand : ItemCommand
  {
    protected VersionCommand(string language, int versionNumber)
    {
      Language = language;
      VersionNumber = versionNumber;
    }

    public string Language { get; }

    public int VersionNumber { get; }
  }

  public class AddVersionCommand : VersionCommand
  {
    public AddVersionCommand(string language, int versionNumber) : base(language, versionNumber)
    {
    }

    public override string ToString() => $"Version {Language} #{VersionNumber}: added";
  }

  public class RemoveVersionCommand : VersionCommand
  {
    public RemoveVersionCommand(string language, int versionNumber) : base(language, versionNumber)
    {
    }

    public override string ToString() => $"Version {Language} #{VersionNumber}: removed";
  }

  public class ChangeTemplateCommand : ItemCommand
  {
    public ChangeTemplateCommand(Guid oldTemplateId, Guid newTemplateId)
    {
      OldTemplateId = oldTemplateId;
      NewTemplateId = newTemplateId;
    }

    public Guid OldTemplateId { get; }

    public Guid NewTemplateId { get; }

    /// <summary>
    /// Both ids use the braced "B" GUID format.
    /// </summary>
    public override string ToString() => $"Template: {OldTemplateId:B} -> {NewTemplateId:B}";
  }
}
