/*
 * Defines the commands a sync runs against a destination store and how each reports itself. Every
 * TreeCommand holds the item it acts on and its subtree, and Execute hands the change to an
 * ITreeDataStore. Create, update, move and rename share one Execute that writes the source item
 * whole, keeping the destination's values for fields the filter excludes; recycle removes the item
 * instead. The commands differ in display colour and in the lines ToDetails yields.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Serialization.Client.Datasources;
using Sitecore.DevEx.Serialization.Client.Query;
using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Serialization.Client.Execution.Commands
{
  /// <summary>
  /// One change that a sync makes to an item of the destination.
  /// </summary>
  public interface IItemCommand
  {
    IItemTreeNode SourceItem { get; }

    ConsoleColor? DisplayColorHint { get; }

    /// <summary>
    /// Lines for the log: a headline at Information and, for updates, further lines at Debug.
    /// </summary>
    IEnumerable<(LogLevel level, string message)> ToDetails();
  }

  /// <summary>
  /// A command on one item of a subtree, carried out on the destination store.
  /// </summary>
  public abstract class TreeCommand : IItemCommand
  {
    protected TreeCommand(IItemData sourceItem, TreeSpec subtree)
    {
      // For RecycleCommand the item wrapped here is the destination's.
      SourceItem = new ItemTreeNode(sourceItem);
      Subtree = subtree;
    }

    public IItemTreeNode SourceItem { get; }

    public TreeSpec Subtree { get; }

    public abstract ConsoleColor? DisplayColorHint { get; }

    public abstract IEnumerable<(LogLevel level, string message)> ToDetails();

    public abstract Task Execute(ITreeDataStore destination, CancellationToken cancellationToken);
  }

  /// <summary>
  /// The item is written whole; for an existing one (DestinationItem) the fields the filter leaves
  /// out keep the destination's values.
  /// </summary>
  public abstract class WriteItemCommand : TreeCommand
  {
    protected WriteItemCommand(IItemData sourceItem, IItemData destinationItem, TreeSpec subtree, Func<Guid, bool> includesField)
      : base(sourceItem, subtree)
    {
      // Null for a create, which has no destination item.
      DestinationItem = destinationItem == null ? null : new ItemTreeNode(destinationItem);
      IncludesField = includesField;
    }

    public IItemTreeNode DestinationItem { get; }

    protected Func<Guid, bool> IncludesField { get; }

    public override Task Execute(ITreeDataStore destination, CancellationToken cancellationToken)
    {
      // The source copy keeps only the fields the filter includes.
      var item = ItemData.CopyOf<ItemData>(SourceItem.Value, field => IncludesField(field.FieldId));
      var existing = DestinationItem?.Value;
      if (existing != null)
      {
        // From the destination only the excluded fields are kept, then added to the matching
        // shared list, language or version. Example: field X excluded and en version 1 holding
        // X='a' gives a written en version 1 with the source's included fields plus X='a'. A
        // language or version the source lacks finds no match, and its kept fields are dropped.
        var kept = ItemData.CopyOf<ItemData>(existing, field => !IncludesField(field.FieldId));
        item.SharedFields.AddRange(kept.SharedFields);
        foreach (var language in kept.UnversionedFields)
        {
          item.UnversionedFields.Find(l => l.Language == language.Language)?.Fields.AddRange(language.Fields);
        }

        foreach (var version in kept.Versions)
        {
          item.Versions.Find(v => v.Language == version.Language && v.VersionNumber == version.VersionNumber)?.Fields.AddRange(version.Fields);
        }
      }

      // existing is passed so the store replaces the stored item; it is null for a create.
      return destination.WriteItem(item, existing, Subtree, cancellationToken);
    }
  }

  public class CreateCommand : WriteItemCommand
  {
    public CreateCommand(IItemData sourceItem, TreeSpec subtree, Func<Guid, bool> includesField) : base(sourceItem, null, subtree, includesField)
    {
    }

    public override ConsoleColor? DisplayColorHint => ConsoleColor.Green;

    public override IEnumerable<(LogLevel level, string message)> ToDetails()
    {
      yield return (LogLevel.Information, $"[{SourceItem.Value.Db}] Created {SourceItem.Value.Path}");
    }
  }

  public class UpdateCommand : WriteItemCommand
  {
    public UpdateCommand(IItemData sourceItem, IItemData destinationItem, TreeSpec subtree, Func<Guid, bool> includesField, IReadOnlyList<ItemCommands.ItemCommand> itemCommands)
      : base(sourceItem, destinationItem, subtree, includesField)
    {
      ItemCommands = itemCommands;
    }

    public IEnumerable<ItemCommands.ItemCommand> ItemCommands { get; }

    public override ConsoleColor? DisplayColorHint => ConsoleColor.Yellow;

    public override IEnumerable<(LogLevel level, string message)> ToDetails()
    {
      yield return (LogLevel.Information, $"[{SourceItem.Value.Db}] Updated {SourceItem.Value.Path}");
      foreach (var command in ItemCommands)
      {
        // Each field-level change goes on its own indented Debug line, as its ToString.
        yield return (LogLevel.Debug, "  " + command);
      }
    }
  }

  public class MoveCommand : WriteItemCommand
  {
    public MoveCommand(IItemData sourceItem, IItemData destinationItem, TreeSpec subtree, Func<Guid, bool> includesField) : base(sourceItem, destinationItem, subtree, includesField)
    {
    }

    public override ConsoleColor? DisplayColorHint => ConsoleColor.Cyan;

    public override IEnumerable<(LogLevel level, string message)> ToDetails()
    {
      // Shows the destination's old path and the source's new one.
      yield return (LogLevel.Information, $"[{SourceItem.Value.Db}] Moved {DestinationItem.Value.Path} to {SourceItem.Value.Path}");
    }
  }

  public class RenameCommand : WriteItemCommand
  {
    public RenameCommand(IItemData sourceItem, IItemData destinationItem, TreeSpec subtree, Func<Guid, bool> includesField) : base(sourceItem, destinationItem, subtree, includesField)
    {
    }

    /// <summary>
    /// Both names come from ItemData.NameOf, the old from the destination and the new from the
    /// source.
    /// </summary>
    public string OldName => ItemData.NameOf(DestinationItem.Value);

    public string NewName => ItemData.NameOf(SourceItem.Value);

    public override ConsoleColor? DisplayColorHint => ConsoleColor.Cyan;

    public override IEnumerable<(LogLevel level, string message)> ToDetails()
    {
      yield return (LogLevel.Information, $"[{SourceItem.Value.Db}] Renamed {DestinationItem.Value.Path} from {OldName} to {NewName}");
    }
  }

  /// <summary>
  /// Removes an item of the destination that the source does not have; SourceItem is that item.
  /// </summary>
  public class RecycleCommand : TreeCommand
  {
    /// <summary>
    /// Takes the destination's item, since the source has none; ToDetails and Execute use its Db
    /// and Path.
    /// </summary>
    public RecycleCommand(IItemData destinationItem, TreeSpec subtree) : base(destinationItem, subtree)
    {
    }

    public override ConsoleColor? DisplayColorHint => ConsoleColor.Red;

    public override IEnumerable<(LogLevel level, string message)> ToDetails()
    {
      yield return (LogLevel.Information, $"[{SourceItem.Value.Db}] Recycled {SourceItem.Value.Path}");
    }

    public override Task Execute(ITreeDataStore destination, CancellationToken cancellationToken)
    {
      // RemoveItem takes descendants too, which is why CommandBuilder recycles only the topmost
      // orphan.
      return destination.RemoveItem(SourceItem.Value, Subtree, cancellationToken);
    }
  }
}
