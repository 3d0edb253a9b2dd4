/*
 * Sequences one tree sync operation: the operation owns both data stores and does the loading,
 * discovery and writing, while this class orders those calls, logs progress and decides whether to
 * validate and write. Initialize runs before DiscoverCommands, and the queue built from discovery
 * is what ExecuteCommands receives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Query;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Validation;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;

namespace Sitecore.DevEx.ResourcePackage.Client
{
    /// <summary>
    /// Runs one operation: loads both stores, discovers the commands, validates the serialized files
    /// when asked, and carries the commands out unless it is a what-if run. Returns the items
    /// evaluated, the commands found and the id of each command's item (a recycled item's parent).
    /// </summary>
    public class TreeSyncOperationExecutor : ITreeSyncOperationExecutor
    {
        /// <summary>
        /// Kept so the filesystem validator can create its own loggers.
        /// </summary>
        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger _logger;

        public TreeSyncOperationExecutor(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            _logger = loggerFactory.CreateLogger<TreeSyncOperationExecutor>();
        }

        public async Task<(long nodeCount, long commandCount, List<string> processedItemsIds)> ExecuteTreeSyncOperation(TreeSyncOperation operation, bool whatIf, bool performValidation, SyncDirection direction, CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();
            _logger.LogConsoleVerbose($"{operation.Name}: {operation.SourceDataStore} to {operation.DestinationDataStore}", ConsoleColor.Cyan);
            var prefetched = await operation.Initialize(cancellationToken).ConfigureAwait(false);
            _logger.LogConsoleVerbose($"Prefetched {prefetched} nodes.");

            // Push direction passes true to discovery; any other direction passes false.
            var results = await operation.DiscoverCommands(direction == SyncDirection.Push, cancellationToken).ConfigureAwait(false);
            // All results' commands are flattened into one queue, kept in result order.
            var commands = new Queue<IItemCommand>(results.SelectMany(result => result.Commands));
            var nodeCount = results.Sum(result => result.NodesProcessed);
            // Ids are taken before anything runs, so a what-if run still lists every discovered
            // command; recycling an item under parent P records P's id, not the item's.
            var processedItemsIds = commands.Select(c => (c is RecycleCommand ? c.SourceItem.Value.ParentId : c.SourceItem.Value.Id).ToString()).ToList();
            _logger.LogConsoleVerbose($"Discovered {commands.Count} changes after evaluating {nodeCount} total items.", ConsoleColor.Green);

            if (performValidation)
            {
                // The source store is checked first, so when both stores are filesystem stores the
                // source is validated.
                var files = operation.SourceDataStore as FilesystemTreeDataStore ?? operation.DestinationDataStore as FilesystemTreeDataStore
                    ?? throw new InvalidOperationException("No filesystem was involved in this operation. Cannot validate filesystem integrity.");
                // Only FilesystemTreeSpec subtrees are validated; OfType drops any other kind of
                // subtree spec.
                if (!await new FilesystemValidator(_loggerFactory).ValidateSubtrees(operation.Subtrees.OfType<FilesystemTreeSpec>().ToList(), files, false, true, cancellationToken).ConfigureAwait(false))
                {
                    // Thrown before any command runs, so nothing has been written to the
                    // destination.
                    throw new InvalidOperationException("Filesystem integrity validation found errors in serialized files! Use the validate command to fix these.");
                }
            }

            // Counted before the queue is handed to ExecuteCommands.
            long commandCount = commands.Count;
            // A what-if run, or one with no commands, skips execution but still returns the
            // counts.
            if (!whatIf && commandCount > 0)
            {
                await operation.ExecuteCommands(commands, cancellationToken).ConfigureAwait(false);
            }

            // The elapsed time covers every step, including validation and writing.
            _logger.LogConsoleVerbose($"Operation complete in {stopwatch.ElapsedMilliseconds}ms.", ConsoleColor.Green);
            return (nodeCount, commandCount, processedItemsIds);
        }
    }
}
