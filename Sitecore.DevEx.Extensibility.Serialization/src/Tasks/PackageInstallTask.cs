/*
 * Installs an .itempackage file into an environment and can then publish what it installed.
 * Execute validates the options and resolves the root configuration. It builds the target
 * environment either from explicit client credentials or from a named environment. Each tree sync
 * operation between the package and that environment then runs in the SerializedToSitecore
 * direction, and the item counts and processed item IDs are added up across operations. After that
 * come a roles sync, optional telemetry and an optional smart publish of the collected IDs. One
 * stopwatch is reused to time the install, the roles step and the publish in turn.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Authentication;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Publishing.Client.Models;
using Sitecore.DevEx.Publishing.Client.Publishing;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Datasources.Package;
using Sitecore.DevEx.Serialization.Roles.Client.Services;
using Sitecore.DevEx.Telemetry.Client.Abstractions;

namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
    public class PackageInstallTask
    {
        private readonly IRootConfigurationManager _configManager;
        private readonly ILoggerFactory _loggerFactory;
        private readonly IServiceProvider _container;
        private readonly ILogger _logger;
        private readonly ITreeSyncOperationFactory _treeSyncOperationFactory;
        private readonly IContentPublisher _contentPublisher;
        private readonly IRolesService _rolesService;
        private readonly IAuthenticationProviderFactory _factory;
        private readonly IEnvironmentConfigurationProvider _configurationProvider;
        private readonly ITelemetryClient _telemetryClient;

        public PackageInstallTask(
            IRootConfigurationManager configManager,
            ITreeSyncOperationFactory treeSyncOperationFactory,
            ILoggerFactory loggerFactory,
            IServiceProvider container,
            IContentPublisher contentPublisher,
            IRolesService rolesService, 
            IAuthenticationProviderFactory factory,
            IEnvironmentConfigurationProvider configurationProvider,
            ITelemetryClient telemetryClient)
        {
            _configManager = configManager ?? throw new ArgumentNullException(nameof(configManager));
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            _container = container ?? throw new ArgumentNullException(nameof(container));
            // The null check on loggerFactory comes earlier, so CreateLogger is never called on
            // null here.
            _logger = loggerFactory.CreateLogger<PackageInstallTask>();
            _treeSyncOperationFactory = treeSyncOperationFactory ?? throw new ArgumentNullException(nameof(treeSyncOperationFactory));
            _contentPublisher = contentPublisher ?? throw new ArgumentNullException(nameof(contentPublisher));
            _rolesService = rolesService ?? throw new ArgumentNullException(nameof(rolesService));
            _configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
            _telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
        }

        public async Task Execute(PackageInstallTaskOptions options)
        {
            // Validation happens before any configuration is read or any environment is contacted.
            options.Validate();

            if (options.WhatIf)
            {
                _logger.LogConsoleInformation("What if mode is active. No changes will be made.", ConsoleColor.Yellow);
            }

            // Started before the configuration is resolved and the package is opened, so the
            // reported install time includes those steps.
            var outerStopwatch = Stopwatch.StartNew();

            var rootConfiguration = await _configManager.ResolveRootConfiguration(options.Config);

            EnvironmentConfiguration environment;
            // A non-null Authority selects the explicit client-credential path. That environment
            // is built with AllowWrite set to true, so the write check below never blocks it.
            if (options.Authority != null)
            {
                environment = new EnvironmentConfiguration(_factory)
                {
                    Authority = options.Authority,
                    Host = options.Cm,
                    UseClientCredentials = true,
                    ClientId = options.ClientId,
                    ClientSecret = options.ClientSecret,
                    AllowWrite = true
                };
            }
            else
            {
                environment = await _configurationProvider.GetEnvironmentConfigurationAsync(options.Config, options.EnvironmentName);
            }

            // What-if mode is allowed against a read-only environment, because it makes no
            // changes.
            if (!environment.AllowWrite && !options.WhatIf)
            {
                throw new InvalidConfigurationException($"Environment {options.EnvironmentName} is not configured to allow writing data. Use what-if, or set the environment to allow writes in the user.json file.");
            }

            // The package stays open until the end of this block, which includes the roles sync
            // and the publish. It is also disposed on the early return when there is nothing to
            // publish.
            using (var package = ActivatorUtilities.CreateInstance<ItemPackage>(_container, PackageMode.Unpack, new FileInfo(options.Package)))
            {
                var moduleConfigurations = await package.ReadModuleConfigurations(options.Include, options.Exclude).ConfigureAwait(false);

                // These module configurations are passed again to the roles sync, so both steps
                // see the same filtered set of modules.
                var treeSyncOperations = _treeSyncOperationFactory.CreateBetweenPackageAndSitecore(environment, package, moduleConfigurations, rootConfiguration.Serialization);

                var executor = new TreeSyncOperationExecutor(_loggerFactory);

                long nodesProcessed = 0;
                // Collected across all operations, with no duplicates removed, and used only as
                // the list of items to publish.
                var processedItemsIds = new System.Collections.Generic.List<string>();

                foreach (var treeSyncOperation in treeSyncOperations)
                {
                    // The second element of the returned tuple is discarded; only the count and
                    // the processed IDs are kept.
                    var  (count, _, processedItemIds) = await executor.ExecuteTreeSyncOperation(treeSyncOperation, options.WhatIf, false, false, SyncDirection.SerializedToSitecore, options.CancellationToken).ConfigureAwait(false);
                    nodesProcessed += count;
                    processedItemsIds.AddRange(processedItemIds);
                }

                _logger.LogConsoleVerbose(string.Empty);
                // For example, 1200ms over 400 items prints 3.0ms/node.
                _logger.LogConsoleVerbose($"Installed {treeSyncOperations.Count} trees in {outerStopwatch.ElapsedMilliseconds}ms ({nodesProcessed} items; {(double)outerStopwatch.ElapsedMilliseconds / Math.Max(1, nodesProcessed):F1}ms/node)");

                // Like SyncTask, what-if leaves the roles alone; the roles timing starts here.
                outerStopwatch.Restart();
                // What-if gives a count of 0, which skips the roles logging below.
                var rolesCount = options.WhatIf ? 0 : await _rolesService.SyncRolesWithItemPackageAsync(rootConfiguration, moduleConfigurations, package, PackageMode.Unpack, environment);
                outerStopwatch.Stop();

                // This guard also keeps the per-role division below from dividing by zero; for
                // example, 300ms over 3 roles prints 100.0ms/role.
                if (rolesCount > 0)
                {
                    _logger.LogConsoleVerbose(string.Empty);
                    _logger.LogInformation(string.Empty);
                    _logger.LogConsoleInformation($"[Roles] Synced {rolesCount} roles completed", ConsoleColor.Green);
                    _logger.LogConsoleVerbose($"Synced {rolesCount} roles in {outerStopwatch.ElapsedMilliseconds}ms ({(double)outerStopwatch.ElapsedMilliseconds / rolesCount:F1}ms/role)");
                }

                // Telemetry is sent in what-if mode too. The two counts are sent as strings and
                // the publish flag as a bool.
                if (rootConfiguration.Settings.TelemetryEnabled)
                {
                    await _telemetryClient.Track("PackageInstallCommand", new System.Collections.Generic.Dictionary<string, object>
                    {
                        ["itemsCount"] = nodesProcessed.ToString(),
                        ["rolesCount"] = rolesCount.ToString(),
                        ["publish"] = options.Publish
                    }, options.CancellationToken);
                }

                // Publishing needs both the Publish option and a real run, since what-if leaves
                // nothing new to publish.
                if (options.Publish && !options.WhatIf)
                {
                    // Returning here skips both the publish call and its log line when no items
                    // were processed.
                    if (!processedItemsIds.Any())
                    {
                        return;
                    }

                    // A fresh stopwatch, so the publish time excludes the install and roles steps.
                    outerStopwatch = Stopwatch.StartNew();

                    // Smart mode is limited to the IDs gathered from the tree sync operations.
                    var publishingOptions = new PublishingOptions
                    {
                        ItemIds = processedItemsIds,
                        PublishMode = PublishMode.Smart,
                    };

                    var updatedItems = await _contentPublisher.PublishContent(environment, publishingOptions, options.CancellationToken);

                    outerStopwatch.Stop();

                    _logger.LogConsoleVerbose(string.Empty);
                    _logger.LogConsoleInformation($"Published {updatedItems} items in {outerStopwatch.ElapsedMilliseconds}ms.", ConsoleColor.Green);
                }
            }
        }
    }
}
