/*
 * Defines one sync run between a source and a destination tree data store over a list of subtree
 * specs, plus a collection type and an executor contract. Initialize loads both stores and returns
 * their combined count. DiscoverCommands compares each subtree's items in the two stores.
 * ExecuteCommands applies a queue of commands to the destination. The optional field filter limits
 * which fields the comparison considers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Serialization.Client.Datasources;
using Sitecore.DevEx.Serialization.Client.Execution;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;
using Sitecore.DevEx.Serialization.Client.Filtering;

namespace Sitecore.DevEx.Serialization.Client
{
  /// <summary>
  /// Makes the destination's subtrees like the source's: load both, discover the commands, then
  /// carry them out on the destination.
  /// </summary>
  public class TreeSyncOperation
  {
    private readonly IFieldFilter _fieldFilter;
    private readonly ILogger _logger;

    public TreeSyncOperation(string name, ITreeDataStore sourceDataStore, ITreeDataStore destinationDataStore, IReadOnlyList<TreeSpec> subtrees, IFieldFilter fieldFilter, ILoggerFactory loggerFactory)
    {
      Name = name;
      SourceDataStore = sourceDataStore;
      DestinationDataStore = destinationDataStore;
      Subtrees = subtrees;
      _fieldFilter = fieldFilter;
      _logger = loggerFactory.CreateLogger<TreeSyncOperation>();
    }

    public string Name { get; }

    public ITreeDataStore SourceDataStore { get; }

    public ITreeDataStore DestinationDataStore { get; }

    public IReadOnlyList<TreeSpec> Subtrees { get; }

    /// <summary>
    /// When set, a command that fails is logged and the rest still run.
    /// </summary>
    public bool ContinueOnItemFailure { get; set; }

    public async Task<long> Initialize(CancellationToken cancellationToken)
    {
      long count = await SourceDataStore.Initialize(Subtrees, cancellationToken).ConfigureAwait(false);
      // When one store object is both source and destination, as in a files-only operation, it is
      // initialized once and its count is added once.
      if (!ReferenceEquals(SourceDataStore, DestinationDataStore))
      {
        count += await DestinationDataStore.Initialize(Subtrees, cancellationToken).ConfigureAwait(false);
      }

      return count;
    }

    public Task<IReadOnlyList<CommandBuilderResult>> DiscoverCommands(bool isPush, CancellationToken cancellationToken)
    {
      // A null filter includes every field.
      var builder = new CommandBuilder(fieldId => _fieldFilter?.Includes(fieldId) ?? true);
      // The list is built eagerly, so every subtree is compared synchronously before the
      // already-completed task is returned.
      IReadOnlyList<CommandBuilderResult> results = Subtrees
        .Select(subtree => builder.Build(subtree, SourceDataStore.GetItems(subtree), DestinationDataStore.GetItems(subtree), isPush))
        .ToList();
      return Task.FromResult(results);
    }

    public async Task ExecuteCommands(Queue<IItemCommand> commands, CancellationToken cancellationToken = default)
    {
      while (commands.Count > 0)
      {
        // Dequeuing consumes the caller's queue. After a full run it is empty, and if an exception
        // propagates, the commands not yet run stay queued.
        var command = (TreeCommand)commands.Dequeue();
        try
        {
          await command.Execute(DestinationDataStore, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ContinueOnItemFailure && !(ex is OperationCanceledException))
        {
          // Only reached when ContinueOnItemFailure is set. Cancellation is never caught here, so
          // a cancelled run stops instead of logging each remaining command.
          _logger.LogError($"{command.SourceItem.Value.Path}: {ex.Message}");
        }
      }
    }

    public override string ToString() => Name;
  }

  public class TreeSyncOperationCollection : List<TreeSyncOperation>, IReadOnlyList<TreeSyncOperation>
  {
    public TreeSyncOperationCollection(IEnumerable<TreeSyncOperation> operations) : base(operations)
    {
    }
  }

  public interface ITreeSyncOperationExecutor
  {
    Task<(long nodeCount, long commandCount, List<string> processedItemsIds)> ExecuteTreeSyncOperation(TreeSyncOperation operation, bool whatIf, bool performValidation, SyncDirection direction, CancellationToken cancellationToken);
  }
}
