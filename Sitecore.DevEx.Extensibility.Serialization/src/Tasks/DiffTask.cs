/*
 * Compares items between two named Sitecore environments and, when push is requested, applies the
 * differences to the destination. Execute validates the options, resolves the root configuration,
 * builds tree sync operations either for a single item path or for the selected module
 * configurations, and then runs them all through the shared executor. Without push every operation
 * runs in what-if mode, so nothing is written. Telemetry records only the operation count, and
 * only when the root settings enable it.
 */
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Serialization;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using Sitecore.DevEx.Serialization.Client.Filtering;
using System.Linq;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Telemetry.Client.Abstractions;
using System.Threading;

namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
    public class DiffTask
    {
        private readonly IRootConfigurationManager _rootConfigurationManager;
        private readonly ISerializationModuleConfigurationManager _serializationConfigurationManager;
        private readonly ILogger<DiffTask> _logger;
        private readonly ITreeSyncOperationFactory _treeSyncOperationFactory;
        private readonly ILoggerFactory _loggerFactory;
        private readonly IExternalPackageResolver _externalPackageResolver;
        private readonly TreeSyncOperationExecutor _treeSyncOperationExecutor;
        private readonly ITelemetryClient _telemetryClient;

        public DiffTask(
            ITreeSyncOperationFactory treeSyncOperationFactory,
            ILoggerFactory loggerFactory,
            IRootConfigurationManager rootConfigurationManager,
            ISerializationModuleConfigurationManager serializationConfigurationManager,
            IExternalPackageResolver externalPackageResolver,
            TreeSyncOperationExecutor treeSyncOperationExecutor,
            ITelemetryClient telemetryClient)
        {
            _treeSyncOperationFactory = treeSyncOperationFactory ?? throw new ArgumentNullException(nameof(treeSyncOperationFactory));
            // The factory is checked before CreateLogger uses it on the next line, so a null
            // factory raises ArgumentNullException rather than a NullReferenceException.
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            _logger = _loggerFactory.CreateLogger<DiffTask>();
            _rootConfigurationManager = rootConfigurationManager ?? throw new ArgumentNullException(nameof(rootConfigurationManager));
            _serializationConfigurationManager = serializationConfigurationManager ?? throw new ArgumentNullException(nameof(serializationConfigurationManager));
            _externalPackageResolver = externalPackageResolver ?? throw new ArgumentNullException(nameof(externalPackageResolver));
            _treeSyncOperationExecutor = treeSyncOperationExecutor ?? throw new ArgumentNullException(nameof(treeSyncOperationExecutor));
            _telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
        }

        public async Task Execute(DiffTaskOptions options)
        {
            // Runs before any configuration is read or anything is logged, so invalid options fail
            // before work starts.
            options.Validate();

            if (options.Push)
            {
                _logger.LogConsoleInformation("Push mode is active. Detected differences will be applied to the destination.", ConsoleColor.Yellow);
            }

            var rootConfiguration = await _rootConfigurationManager.ResolveRootConfiguration(options.Config);

            TreeSyncOperationCollection operations;

            // A whitespace-only Path counts as absent and falls through to the module branch, the
            // same test DiffTaskOptions uses when rejecting Path combined with Include or Exclude.
            if (!string.IsNullOrWhiteSpace(options.Path))
            {
                operations = await GetOperationsFromItemPath(options, rootConfiguration);
            }
            else
            {
                operations = await GetOperationsFromModuleConfigurations(options, rootConfiguration);
            }

            await ExecuteInternal(operations, options.Push, rootConfiguration, options.CancellationToken);
        }

        /// <summary>
        /// Like the item-path branch, this checks the destination's AllowWrite before building
        /// operations, so push to a read-only endpoint fails early.
        /// </summary>
        private async Task<TreeSyncOperationCollection> GetOperationsFromModuleConfigurations(DiffTaskOptions options, Configuration.Models.RootConfiguration rootConfiguration)
        {
            // Unlike the item-path branch, the module configuration filtered by Include and
            // Exclude is read before endpoints are resolved, so configuration errors surface
            // before an unknown endpoint or a read-only destination is reported.
            var serializationConfiguration = await _serializationConfigurationManager
                .ReadSerializationConfiguration(rootConfiguration, new ModuleGlobResolver(_loggerFactory.CreateLogger<ModuleGlobResolver>(), _externalPackageResolver), options.Include, options.Exclude);
            var endpoints = ResolveEndpoints(rootConfiguration, options.Source, options.Destination);

            // Both conditions are needed: a read-only destination is accepted for a plain diff,
            // because without push the executor runs in what-if mode.
            if (!endpoints.Destination.AllowWrite && options.Push)
            {
                throw new InvalidConfigurationException($"Endpoint {endpoints.Destination.Name} is not configured to allow writing data. Use what-if, or set the endpoint to allow writes in the user.json file.");
            }

            return _treeSyncOperationFactory.CreateBetweenSitecoreInstances(endpoints.Source, endpoints.Destination, serializationConfiguration, rootConfiguration.Serialization);
        }

        private async Task<TreeSyncOperationCollection> GetOperationsFromItemPath(DiffTaskOptions options, Configuration.Models.RootConfiguration rootConfiguration)
        {
            var endpoints = ResolveEndpoints(rootConfiguration, options.Source, options.Destination);
            if (!endpoints.Destination.AllowWrite && options.Push)
            {
                throw new InvalidConfigurationException($"Endpoint {endpoints.Destination.Name} is not configured to allow writing data. Use what-if, or set the endpoint to allow writes in the user.json file.");
            }

            // Create filter
            var moduleConfigurations = await _serializationConfigurationManager
                .ReadSerializationConfiguration(rootConfiguration, new ModuleGlobResolver(_loggerFactory.CreateLogger<ModuleGlobResolver>(), _externalPackageResolver));

            // The filter goes to a single operation whose TreeSpec covers just the item at Path
            // (SingleItem scope) with no push operations allowed in the spec, comparing
            // SourceDatabase against DestinationDatabase, which DiffTaskOptions defaults to
            // master.
            var filter = new ConfigurationFieldFilter(moduleConfigurations, rootConfiguration.Serialization);

            // manual tree operation
            return new TreeSyncOperationCollection(new[]
            {
                _treeSyncOperationFactory.CreateBetweenSitecoreInstances(
                    endpoints.Source,
                    endpoints.Destination,
                    new TreeSpec
                    {
                        AllowedPushOperations = AllowedPushOperations.None,
                        Path = ItemPath.FromPathString(options.Path),
                        Scope = TreeScope.SingleItem
                    },
                    options.SourceDatabase,
                    options.DestinationDatabase,
                    fieldFilter: filter
                )
            });
        }

        private async Task ExecuteInternal(TreeSyncOperationCollection treeSyncOperations, bool push, Configuration.Models.RootConfiguration rootConfiguration, CancellationToken cancellationToken)
        {
            // Task.WhenAll awaits every operation together, so they run concurrently; if any
            // faults, the await rethrows and the telemetry below is skipped. isWhatIf is the
            // inverse of push, and target reports and preview are always off.
            await Task.WhenAll(treeSyncOperations
                .Select(op => _treeSyncOperationExecutor.ExecuteTreeSyncOperation(op, isWhatIf: !push, generateTargetReport: false, isPreview: false, cancellationToken: cancellationToken))
                ).ConfigureAwait(false);

            // Reached only after all operations finish without an exception; operationsCount is
            // the collection size, for example 1 for an item-path diff.
            if (rootConfiguration.Settings.TelemetryEnabled)
            {
                await _telemetryClient.Track(
                    "DiffCommand",
                    new Dictionary<string, object?>
                    {
                        { "operationsCount", treeSyncOperations.Count }
                    },
                    cancellationToken);
            }
        }

        private static (Configuration.Models.EnvironmentConfiguration Source, Configuration.Models.EnvironmentConfiguration Destination) ResolveEndpoints(Configuration.Models.RootConfiguration rootConfiguration, string sourceEndpointName, string destinationEndpointName)
        {
            // Blank names are rejected before the lookup; for example a source named 'staging'
            // that is missing from Environments throws with that name in the message. Source is
            // checked first, so when both names are wrong only the source error is reported.
            if (string.IsNullOrWhiteSpace(sourceEndpointName) || !rootConfiguration.Environments.TryGetValue(sourceEndpointName, out var source))
            {
                throw new InvalidConfigurationException($"Source endpoint {sourceEndpointName} was not defined. Use the login command to define it.");
            }

            if (string.IsNullOrWhiteSpace(destinationEndpointName) || !rootConfiguration.Environments.TryGetValue(destinationEndpointName, out var destination))
            {
                throw new InvalidConfigurationException($"Destination endpoint {destinationEndpointName} was not defined. Use the login command to define it.");
            }

            return (source, destination);
        }
    }
}
