/*
 * Runs one sync between serialized item files and a server. It validates the options, reads the
 * root and module configuration, loads the environment, builds tree operations and runs them all
 * at once. After that it syncs roles, sends telemetry and, if asked, publishes the items that were
 * processed. One stopwatch is reused across the phases: it is stopped after the item sync,
 * restarted for roles and replaced for the publish. The per-tree results supply both the item
 * count used in the log and telemetry and the item IDs handed to the publisher.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Publishing.Client.Models;
using Sitecore.DevEx.Publishing.Client.Publishing;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Roles.Client.Services;
using Sitecore.DevEx.Telemetry.Client.Abstractions;
using System.Collections.Generic;

namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
    /// <summary>
    /// Syncs items and roles between serialized files and a server in the direction the options
    /// give, then optionally publishes the synced items.
    /// </summary>
    public class SyncTask
    {
        private readonly IRootConfigurationManager _rootConfigurationManager;
        private readonly ISerializationModuleConfigurationManager _serializationConfigurationManager;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger _logger;
        private readonly ITreeSyncOperationFactory _treeSyncOperationFactory;
        /// <summary>
        /// Used only to build the module glob resolver that reads the module configuration.
        /// </summary>
        private readonly IExternalPackageResolver _externalPackageResolver;
        private readonly IContentPublisher _contentPublisher;
        private readonly IRolesService _rolesService;
        private readonly IEnvironmentConfigurationProvider _configurationProvider;
        private readonly ITelemetryClient _telemetryClient;

        public SyncTask(
            IRootConfigurationManager rootConfigurationManager,
            ISerializationModuleConfigurationManager serializationConfigurationManager,
            ITreeSyncOperationFactory treeSyncOperationFactory,
            ILoggerFactory loggerFactory,
            IExternalPackageResolver externalPackageResolver,
            IContentPublisher contentPublisher,
            IRolesService rolesService,
            IEnvironmentConfigurationProvider configurationProvider,
            ITelemetryClient telemetryClient)
        {
            _rootConfigurationManager = rootConfigurationManager ?? throw new ArgumentNullException(nameof(rootConfigurationManager));
            _serializationConfigurationManager = serializationConfigurationManager ?? throw new ArgumentNullException(nameof(serializationConfigurationManager));
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            // The logger is created only after the null check on the factory above has passed, so
            // a null factory throws ArgumentNullException rather than a null reference error.
            _logger = loggerFactory.CreateLogger<SyncTask>();
            _treeSyncOperationFactory = treeSyncOperationFactory ?? throw new ArgumentNullException(nameof(treeSyncOperationFactory));
            _externalPackageResolver = externalPackageResolver ?? throw new ArgumentNullException(nameof(externalPackageResolver));
            _contentPublisher = contentPublisher ?? throw new ArgumentNullException(nameof(contentPublisher));
            _rolesService = rolesService ?? throw new ArgumentNullException(nameof(rolesService));
            _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
            _telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
        }

        public async Task Execute(SyncTaskOptions options)
        {
            // Options are validated before anything is read or timed.
            options.Validate();

            if (options.WhatIf)
            {
                _logger.LogConsoleInformation("What if mode is active. No changes will be made.", ConsoleColor.Yellow);
            }

            // Timing starts here, so the reported tree sync time also includes reading the root,
            // module and environment configuration.
            var outerStopwatch = Stopwatch.StartNew();

            var rootConfiguration = await _rootConfigurationManager.ResolveRootConfiguration(options.Config);

            // A new glob resolver is built on each call, and the include and exclude options
            // narrow which modules are read.
            var moduleConfigurations = await _serializationConfigurationManager.ReadSerializationConfiguration(
                rootConfiguration,
                new ModuleGlobResolver(_loggerFactory.CreateLogger<ModuleGlobResolver>(), _externalPackageResolver),
                options.Include,
                options.Exclude);

            // Unlike the install task, the environment always comes from configuration, because
            // these options have no client credential path.
            var environmentConfiguration = await _configurationProvider.GetEnvironmentConfigurationAsync(options.Config, options.EnvironmentName);

            // A push into the server is refused when the environment disallows writes, unless it
            // is a what-if; a pull writes only files.
            if (!environmentConfiguration.AllowWrite)
            {
                if (!options.WhatIf && options.Direction == SyncDirection.SerializedToSitecore)
                {
 				    throw new InvalidConfigurationException($"Environment {options.EnvironmentName} is not configured to allow writing data. Use what-if, or set the environment to allow writes in the user.json file.");
                }
            }

            // Start retrieving operation descriptions from the server,
            // or retrieving from the filesystem
            var treeSyncOperations = _treeSyncOperationFactory.CreateBetweenSitecoreAndFiles(
                environmentConfiguration,
                moduleConfigurations,
                rootConfiguration.Serialization,
                options.Direction,
                options.UseDebugSignatures)
                ;

            // A single executor is shared by every operation that runs concurrently below.
            var executor = new TreeSyncOperationExecutor(_loggerFactory);

            // Force overrides the configured setting, so item failures are tolerated when either
            // one is set.
            var continueOnItemFailure = rootConfiguration.Serialization.ContinueOnItemFailure || options.Force;

            // All tree operations run concurrently on the thread pool, and the first failure is
            // rethrown once all have finished. Results come back in the same order as the
            // operations.
            var processingResults = await Task.WhenAll(treeSyncOperations.Select(operation => Task.Run(() => executor.ExecuteTreeSyncOperation(operation, options.WhatIf, !options.SkipValidation, continueOnItemFailure, options.Direction, options.CancellationToken), options.CancellationToken))).ConfigureAwait(false);

            // The totalOperationsCount of each result is summed; for example, trees of 120 and 80
            // nodes give 200.
            var nodesProcessed = processingResults.Select(p => p.totalOperationsCount).Sum();

            outerStopwatch.Stop();

            _logger.LogConsoleVerbose(string.Empty);
            // Math.Max(1, ...) keeps the per-node figure finite when nothing was processed; for
            // example, 0 nodes in 50ms prints 50.0ms/node.
            _logger.LogConsoleVerbose($"Synced {treeSyncOperations.Count} trees in {outerStopwatch.ElapsedMilliseconds}ms ({nodesProcessed} items; {(double)outerStopwatch.ElapsedMilliseconds / Math.Max(1, nodesProcessed):F1}ms/node)");
  
            // Declared outside the what-if branch so that telemetry can always report it.
            var rolesCount = 0;

            // Roles are skipped entirely in what-if mode, so rolesCount stays 0 in telemetry.
            if (!options.WhatIf)
            {
                // Restarted, so the roles timing leaves out the item sync time.
                outerStopwatch.Restart();

                // The sync direction is passed through, so roles move the same way as the items.
                rolesCount = await _rolesService.SyncRoles(rootConfiguration, moduleConfigurations, environmentConfiguration, options.Direction);

                outerStopwatch.Stop();

                // The per-role division below is reached only when rolesCount is positive, so it
                // cannot divide by zero.
                if (rolesCount > 0)
                {
                    _logger.LogConsoleVerbose(string.Empty);
                    _logger.LogInformation(string.Empty);
                    _logger.LogConsoleInformation($"[Roles] Synced {rolesCount} roles completed", ConsoleColor.Green);
                    _logger.LogConsoleVerbose($"Synced {rolesCount} roles in {outerStopwatch.ElapsedMilliseconds}ms ({(double)outerStopwatch.ElapsedMilliseconds / rolesCount:F1}ms/role)");
                }
            }

            // Telemetry is sent before the publish step, so it is recorded even when the publish
            // returns early or throws.
            if (rootConfiguration.Settings.TelemetryEnabled)
            {
                // The event name is the sync direction, so pushes and pulls are counted apart.
                await _telemetryClient.Track(options.Direction.ToString(), new System.Collections.Generic.Dictionary<string, object>
                {
                    ["itemsCount"] = nodesProcessed.ToString(),
                    ["rolesCount"] = rolesCount.ToString(),
                    ["publish"] = options.Publish
                }, options.CancellationToken);
            }

            if (options.Publish && !options.WhatIf)
            {
                // IDs are flattened across all trees. Duplicates are not removed.
                List<string> processedItemsIds = processingResults.SelectMany(p => p.processedItemsIds).ToList();

                // With no processed IDs there is nothing to publish, so the method returns without
                // logging anything about publishing.
                if (!processedItemsIds.Any())
                {
                    return;
                }

                outerStopwatch = Stopwatch.StartNew();

                // Smart mode is limited to the collected IDs, and the publish targets come
                // straight from the options; the install task does not set targets.
                var publishingOptions = new PublishingOptions
                {
                    Targets = options.Targets,
                    ItemIds = processedItemsIds,
                    PublishMode = PublishMode.Smart,
                };

                // The publisher's result is discarded.
                await _contentPublisher.PublishContent(environmentConfiguration, publishingOptions, options.CancellationToken);

                outerStopwatch.Stop();

                _logger.LogConsoleVerbose(string.Empty);
                // Unlike the install task, the publish result count is not reported here, only the
                // elapsed time.
                _logger.LogConsoleInformation($"Publishing is finished  in {outerStopwatch.ElapsedMilliseconds}ms.", ConsoleColor.Green);
            }
        }
    }
}
