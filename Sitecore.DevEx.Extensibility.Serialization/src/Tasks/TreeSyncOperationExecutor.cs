/*
 * Runs a tree sync operation from start to finish and reports its progress and timings through the
 * logger. The main overload prefetches nodes and can start filesystem validation in the
 * background. It then discovers commands for the subtrees, prints and queues them, and waits for
 * validation before applying the queue to the destination. The other two overloads only set
 * options and delegate to it. The validation method also serves as that background task, and it
 * throws if neither side of the operation is a filesystem store.
 */
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Query;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Validation;
using Sitecore.DevEx.Serialization.Client.Execution;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
    public class TreeSyncOperationExecutor
    {
        /// <summary>
        /// Kept so each validation run can build its own FilesystemValidator.
        /// </summary>
        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger _logger;

        /// <summary>
        /// Throws ArgumentNullException on a null factory; the logger is created from it once.
        /// </summary>
        public TreeSyncOperationExecutor(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            _logger = loggerFactory.CreateLogger<TreeSyncOperationExecutor>();
        }           

        /// <summary>
        /// As below; a command that fails is logged and the rest still run when continueOnItemFailure
        /// is set.
        /// </summary>
        public virtual async Task<(long totalOperationsCount, long commandCount, List<string> processedItemsIds)> ExecuteTreeSyncOperation(TreeSyncOperation operation, bool whatIf, bool performValidation, bool continueOnItemFailure, SyncDirection direction, CancellationToken cancellationToken)
        {
            // Writes the flag onto the operation object itself, so it stays set on that object
            // after this call.
            operation.ContinueOnItemFailure = continueOnItemFailure;
            return await ExecuteTreeSyncOperation(operation, whatIf, performValidation, direction, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Compares two environments (no validation, no filesystem). What-if shows every
        /// difference; otherwise the same differences are applied to the destination, whatever
        /// push operations the subtrees allow. Reports and previews are not made.
        /// </summary>
        public virtual Task<(long nodeCount, long commandCount, List<string> processedItemsIds)> ExecuteTreeSyncOperation(TreeSyncOperation operation, bool isWhatIf, bool generateTargetReport, bool isPreview, CancellationToken cancellationToken)
        {
            return ExecuteTreeSyncOperation(operation, isWhatIf, false, SyncDirection.SourceEnvironment, cancellationToken);
        }

        /// <summary>
        /// Returns the summed NodesProcessed of all discovery results, the number of discovered
        /// commands and one id per command in discovery order; all three are filled in what-if mode
        /// too.
        /// </summary>
        public virtual async Task<(long nodeCount, long commandCount, List<string> processedItemsIds)> ExecuteTreeSyncOperation(TreeSyncOperation operation, bool whatIf, bool performValidation, SyncDirection direction, CancellationToken cancellationToken)
        {
            // Every log line of the run is written inside a scope named after the operation.
            using (_logger.BeginScope(operation.Name))
            {
                var processedItemsIds = new List<string>();

                Stopwatch stopwatch = Stopwatch.StartNew();

                _logger.LogConsoleVerbose($"Source: {operation.SourceDataStore}{Environment.NewLine}Destination: {operation.DestinationDataStore}", ConsoleColor.Cyan);

                _logger.LogConsoleVerbose("Loading data...", ConsoleColor.Magenta);

                // Prefetch Data
                var prefetchedNodeCount = await operation.Initialize(cancellationToken);
                // Elapsed time since start; the later phases subtract it to get their own
                // durations.
                var prefetchTime = stopwatch.ElapsedMilliseconds;
                _logger.LogConsoleVerbose($"Prefetched {prefetchedNodeCount} nodes.", ConsoleColor.Green);
                // For example 500ms over 200 nodes prints 2.5ms/node; Math.Max keeps zero nodes from
                // dividing by zero.
                _logger.LogConsoleVerbose($"> {prefetchTime}ms ({prefetchTime / (double)Math.Max(1, prefetchedNodeCount):F1}ms/node)", ConsoleColor.Gray);
                _logger.LogConsoleVerbose(string.Empty);
                
                // Validate operation filesystems if any
                Task<bool> validationTask = Task.FromResult(true);
                if (performValidation)
                {
                    // Runs on the thread pool alongside command discovery; fix is false, so files
                    // are only checked and not repaired. Any exception it throws surfaces where it
                    // is awaited below.
                    validationTask = Task.Run(() => ExecuteTreeSyncOperationValidation(operation, false, true, cancellationToken), cancellationToken);
                }

                // Execute Operation
                _logger.LogConsoleVerbose($"Discovering update commands for {operation.Subtrees.Count} subtrees...", ConsoleColor.Magenta);
                // Only the Push direction passes true here; every other direction passes false.
                var discoveredCommands = await operation.DiscoverCommands(direction == SyncDirection.Push, cancellationToken);
                // For example, 1200ms elapsed with prefetch at 500ms gives 700ms spent
                // discovering.
                var processingTime = stopwatch.ElapsedMilliseconds - prefetchTime;

                _logger.LogInformation(string.Empty);

                // Capacity is the total command count across all results, so the queue does not
                // grow while it fills.
                var executionQueue = new Queue<IItemCommand>(discoveredCommands.Sum(c => c.Commands.Count));
                var commandCount = 0;
                long nodeCount = 0;
                // nodeCount sums each result's NodesProcessed rather than using the prefetched
                // count logged earlier.
                foreach (var result in discoveredCommands)
                {
                    nodeCount += result.NodesProcessed;
                    foreach (var command in result.Commands)
                    {
                        // Printed before validation has finished, so commands appear in the log
                        // even when validation later fails.
                        CommandPrinter.PrintDiscoveredCommand(command, _logger);

                        // For a RecycleCommand the source item's parent id is recorded; every
                        // other command records the source item's own id.
                        if (!(command is RecycleCommand))
                        {
                            processedItemsIds.Add(command.SourceItem.Value.Id.ToString());
                        }
                        else
                        {
                            processedItemsIds.Add(command.SourceItem.Value.ParentId.ToString());
                        }

                        executionQueue.Enqueue(command);
                        commandCount++;
                    }
                }

                if (commandCount > 0)
                {
                    _logger.LogInformation(string.Empty);
                }

                // Collect result of operation filesystem validation
                bool validationResult = await validationTask.ConfigureAwait(false);
                // Awaited after discovery but before anything runs, so a failed validation throws
                // here and no command is applied.
                if (!validationResult)
                {
                    throw new ValidationFailedException("Filesystem integrity validation found errors in serialized files! Use the validate command to fix these.");
                }

                // In what-if mode, or when nothing was discovered, the queue is never executed and
                // only the summary is logged.
                var isExecutingCommands = !whatIf && executionQueue.Count > 0;

                _logger.LogConsoleInformation($"Discovered {commandCount} changes after evaluating {nodeCount} total items.", ConsoleColor.Green);
                _logger.LogConsoleVerbose($"> {processingTime}ms ({processingTime / (double)Math.Max(1, nodeCount):F1}ms/node).", ConsoleColor.Gray);

                // Put a blank line between sets of finding/executing logs
                _logger.LogInformation(string.Empty);

                if (isExecutingCommands)
                {
                    _logger.LogConsoleInformation("Applying changes...", ConsoleColor.Green);

                    await operation.ExecuteCommands(executionQueue, cancellationToken);
                    // This is whatever time is left after prefetch and discovery. For example,
                    // 2000ms total, 500ms prefetch and 700ms discovery leave 800ms; with 16
                    // commands that prints 50.0ms/command.
                    var executionTime = stopwatch.ElapsedMilliseconds - processingTime - prefetchTime;
                    _logger.LogConsoleInformation($"Changes have been applied to {operation.DestinationDataStore}.", ConsoleColor.Green);
                    _logger.LogConsoleVerbose($"> {executionTime:F1}ms ({executionTime / (double)Math.Max(1, commandCount):F1}ms/command)", ConsoleColor.Gray);
                }

                // Stop stopwatch and log final results
                stopwatch.Stop();
                _logger.LogConsoleVerbose(string.Empty);
                // The total includes prefetch, discovery, waiting on validation and execution.
                _logger.LogConsoleVerbose($"Operation complete. {nodeCount} items were evaluated and {commandCount} commands were discovered{(whatIf ? string.Empty : " and executed")} in {stopwatch.ElapsedMilliseconds:F1}ms.", ConsoleColor.Green);
                _logger.LogConsoleVerbose($"> {stopwatch.ElapsedMilliseconds / (double)Math.Max(1, nodeCount):F1}ms/node overall", ConsoleColor.Gray);
                _logger.LogConsoleVerbose($"> {stopwatch.ElapsedMilliseconds / (double)Math.Max(1, commandCount):F1}ms/command overall", ConsoleColor.Gray);

                return (nodeCount, commandCount, processedItemsIds);
            }
        }

        /// <summary>
        /// Picks the source store when it is a FilesystemTreeDataStore, otherwise the destination.
        /// Only subtrees that are FilesystemTreeSpec are handed to the validator; the others are
        /// skipped.
        /// </summary>
        public virtual Task<bool> ExecuteTreeSyncOperationValidation(TreeSyncOperation operation, bool fix, bool trustDataStoreCache, CancellationToken cancellationToken = default)
        {
            var validator = new FilesystemValidator(_loggerFactory);
            var filesystem = operation.SourceDataStore as FilesystemTreeDataStore ?? operation.DestinationDataStore as FilesystemTreeDataStore;
            if (filesystem == null)
            {
                throw new InvalidOperationException("No filesystem was involved in this TreeSyncOperation. Cannot validate filesystem integrity.");
            }

            // fix and trustDataStoreCache are passed through unchanged; the main overload uses
            // false and true.
            return validator.ValidateSubtrees(
                operation.Subtrees.OfType<FilesystemTreeSpec>().ToList(),
                filesystem,
                fix,
                trustDataStoreCache,
                cancellationToken);
        }       
    }
}
