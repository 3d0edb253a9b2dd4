/*
 * Works out the commands that make the destination's items of one subtree match the source's.
 * Build filters both sides by the subtree's path rules and matches items by id. Each source item
 * gets at most one command: create, move, rename or update, where an update carries the
 * field-level differences found by Compare and CompareFields. Destination items the source lacks
 * are recycled from the top down. On a push, the operations allowed for each path limit which
 * commands are made; on a pull, everything is allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Sitecore.DevEx.Serialization.Client.Comparison;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;
using Sitecore.DevEx.Serialization.Client.Execution.Commands.ItemCommands;
using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Serialization.Client.Execution
{
  /// <summary>
  /// Compares the source's and the destination's items of one subtree (matched by id) and lists
  /// the commands that make the destination like the source.
  /// </summary>
  public class CommandBuilder
  {
    /// <summary>
    /// Decides per field id whether a field takes part; fields it rejects are neither compared nor
    /// reset.
    /// </summary>
    private readonly Func<Guid, bool> _includesField;

    public CommandBuilder(Func<Guid, bool> includesField)
    {
      _includesField = includesField;
    }

    public CommandBuilderResult Build(TreeSpec subtree, IEnumerable<IItemData> sourceItems, IEnumerable<IItemData> destinationItems, bool isPush)
    {
      // The path checks run with a null logger, so their messages are discarded.
      var logger = NullLogger.Instance;
      var source = sourceItems.Where(item => subtree.IncludesPath(item.Path, logger)).ToList();
      var destination = new Dictionary<Guid, IItemData>();
      foreach (var item in destinationItems.Where(item => subtree.IncludesPath(item.Path, logger)))
      {
        // When two destination items share an id, the later replaces the earlier.
        destination[item.Id] = item;
      }

      AllowedPushOperations Allowed(ItemPath path) => isPush ? subtree.GetAllowedPushOperationsForItem(path, logger) : AllowedPushOperations.CreateUpdateAndDelete;

      var commands = new List<IItemCommand>();
      var sourceIds = new HashSet<Guid>();
      // Ordered by the count of '/', so /sitecore/content (2) comes before /sitecore/content/Home
      // (3), and a parent's create comes before its children's.
      foreach (var item in source.OrderBy(item => item.Path.ToPathString().Count(c => c == '/')))
      {
        sourceIds.Add(item.Id);
        var allowed = Allowed(item.Path);
        if (!destination.TryGetValue(item.Id, out var existing))
        {
          // Any allowed value other than None permits a create.
          if (allowed != AllowedPushOperations.None)
          {
            commands.Add(new CreateCommand(item, subtree, _includesField));
          }

          continue;
        }

        // An item that already exists is left alone unless updates are allowed.
        if (allowed == AllowedPushOperations.None || allowed == AllowedPushOperations.CreateOnly)
        {
          continue;
        }

        // Compare runs even when a move or rename is chosen. Those commands also write the whole
        // item, so field changes still go along, though they are not listed.
        var itemCommands = Compare(item, existing);
        // A move outranks a rename, and a rename outranks an update, so a moved and renamed item
        // yields only a MoveCommand.
        if (item.ParentId != existing.ParentId)
        {
          commands.Add(new MoveCommand(item, existing, subtree, _includesField));
        }
        else if (!string.Equals(ItemData.NameOf(item), ItemData.NameOf(existing), StringComparison.Ordinal))
        {
          commands.Add(new RenameCommand(item, existing, subtree, _includesField));
        }
        else if (itemCommands.Count > 0)
        {
          commands.Add(new UpdateCommand(item, existing, subtree, _includesField, itemCommands));
        }
      }

      // Orphans: the destination's items the source lacks. Only the topmost is recycled, its
      // descendants go with it.
      var recycled = new List<ItemPath>();
      // Shortest path first, so a child under a recycled path is skipped: with orphans /a and
      // /a/b, only /a gets a RecycleCommand. An orphan whose path does not allow delete is kept.
      foreach (var orphan in destination.Values.Where(item => !sourceIds.Contains(item.Id)).OrderBy(item => item.Path.ToPathString().Length))
      {
        if (recycled.Any(path => TreeSpec.Depth(path, orphan.Path) != null) || Allowed(orphan.Path) != AllowedPushOperations.CreateUpdateAndDelete)
        {
          continue;
        }

        recycled.Add(orphan.Path);
        commands.Add(new RecycleCommand(orphan, subtree));
      }

      // NodesProcessed counts the source items inside the subtree, not the commands.
      return new CommandBuilderResult(commands, source.Count, subtree);
    }

    private List<ItemCommand> Compare(IItemData source, IItemData destination)
    {
      var commands = new List<ItemCommand>();
      if (source.TemplateId != destination.TemplateId)
      {
        commands.Add(new ChangeTemplateCommand(destination.TemplateId, source.TemplateId));
      }

      CompareFields(source.SharedFields, destination.SharedFields, null, null, commands);
      var destinationLanguages = (destination.UnversionedFields ?? Enumerable.Empty<IItemLanguage>()).ToList();
      foreach (var language in source.UnversionedFields ?? Enumerable.Empty<IItemLanguage>())
      {
        CompareFields(language.Fields, destinationLanguages.FirstOrDefault(l => l.Language == language.Language)?.Fields, language.Language, null, commands);
      }

      // A language that only the destination has is compared against nothing, so each of its
      // included fields gets a ResetFieldCommand.
      foreach (var language in destinationLanguages.Where(l => source.UnversionedFields?.Any(s => s.Language == l.Language) != true))
      {
        CompareFields(null, language.Fields, language.Language, null, commands);
      }

      var destinationVersions = (destination.Versions ?? Enumerable.Empty<IItemVersion>()).ToList();
      var sourceVersions = (source.Versions ?? Enumerable.Empty<IItemVersion>()).ToList();
      foreach (var version in sourceVersions)
      {
        var existing = destinationVersions.FirstOrDefault(v => v.Language == version.Language && v.VersionNumber == version.VersionNumber);
        if (existing == null)
        {
          // For a new version, each included source field is then compared against nothing and
          // yields an UpdateFieldCommand.
          commands.Add(new AddVersionCommand(version.Language, version.VersionNumber));
        }

        CompareFields(version.Fields, existing?.Fields, version.Language, version.VersionNumber, commands);
      }

      // Destination versions with no source version of the same language and number are removed.
      commands.AddRange(destinationVersions
        .Where(v => !sourceVersions.Any(s => s.Language == v.Language && s.VersionNumber == v.VersionNumber))
        .Select(v => new RemoveVersionCommand(v.Language, v.VersionNumber)));
      return commands;
    }

    private void CompareFields(IEnumerable<IItemFieldValue> source, IEnumerable<IItemFieldValue> destination, string language, int? version, List<ItemCommand> commands)
    {
      var sourceFields = (source ?? Enumerable.Empty<IItemFieldValue>()).Where(f => _includesField(f.FieldId)).ToList();
      var destinationFields = (destination ?? Enumerable.Empty<IItemFieldValue>()).Where(f => _includesField(f.FieldId)).ToList();
      foreach (var field in sourceFields)
      {
        var existing = destinationFields.FirstOrDefault(f => f.FieldId == field.FieldId);
        // A field absent in the destination, a different value (compared ordinally, so case
        // matters) or a different BlobId each yields an update; for example, source 'b' against
        // destination 'a'.
        if (existing == null || existing.Value != field.Value || existing.BlobId != field.BlobId)
        {
          commands.Add(new UpdateFieldCommand(new FieldComparisonResult(field, existing), language, version));
        }
      }

      // Included fields that the destination has and the source lacks are reset.
      commands.AddRange(destinationFields
        .Where(f => sourceFields.All(s => s.FieldId != f.FieldId))
        .Select(f => new ResetFieldCommand(f, language, version)));
    }
  }

  public class CommandBuilderResult
  {
    public CommandBuilderResult(IReadOnlyCollection<IItemCommand> commands, long nodesProcessed, TreeSpec subtree)
    {
      Commands = commands;
      NodesProcessed = nodesProcessed;
      Subtree = subtree;
    }

    public IReadOnlyCollection<IItemCommand> Commands { get; }

    public long NodesProcessed { get; }

    public TreeSpec Subtree { get; }
  }
}
