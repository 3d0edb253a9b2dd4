/*
 * Builds an item package file from serialized content. Execute resolves the root and module
 * configurations and opens a new package for writing at the output path. It stores the module
 * configurations in the package, runs each file-to-package tree sync operation in turn, then adds
 * roles. The package is finished only after items and roles are written, and it is disposed when
 * the using block ends. Item and role counts feed the console summary and, when enabled,
 * telemetry.
 */
namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
  using Microsoft.Extensions.DependencyInjection;
  using Microsoft.Extensions.Logging;
  using Sitecore.DevEx.Client.Logging;
  using Sitecore.DevEx.Client.Tasks;
  using Sitecore.DevEx.Configuration;
  using Sitecore.DevEx.Configuration.Models;
  using Sitecore.DevEx.Serialization.Client;
  using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
  using Sitecore.DevEx.Serialization.Client.Datasources.Package;
  using Sitecore.DevEx.Serialization.Models;
  using Sitecore.DevEx.Serialization.Roles.Client.Services;
using Sitecore.DevEx.Telemetry.Client.Abstractions;
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Threading.Tasks;

  public class PackageCreateTask
  {
    private readonly IRootConfigurationManager _rootConfigurationManager;
    private readonly ISerializationModuleConfigurationManager _serializationConfigurationManager;
    private readonly ILoggerFactory _loggerFactory;
    private readonly IServiceProvider _container;
    private readonly ILogger _logger;
    private readonly ITreeSyncOperationFactory _treeSyncOperationFactory;
    private readonly IExternalPackageResolver _externalPackageResolver;
    private readonly IRolesService _rolesService;
    private readonly ITelemetryClient _telemetryClient;

    public PackageCreateTask(
      IRootConfigurationManager rootConfigurationManager,
      ISerializationModuleConfigurationManager serializationConfigurationManager,
      ITreeSyncOperationFactory treeSyncOperationFactory,
      ILoggerFactory loggerFactory,
      IServiceProvider container,
      IExternalPackageResolver externalPackageResolver,
      IRolesService rolesService,
      ITelemetryClient telemetryClient)
    {
      this._rootConfigurationManager = rootConfigurationManager ?? throw new ArgumentNullException(nameof(rootConfigurationManager));
      this._serializationConfigurationManager = serializationConfigurationManager ?? throw new ArgumentNullException(nameof(serializationConfigurationManager));
      this._loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
      this._container = container ?? throw new ArgumentNullException(nameof(container));
      this._logger = loggerFactory.CreateLogger<PackageCreateTask>();
      this._treeSyncOperationFactory = treeSyncOperationFactory ?? throw new ArgumentNullException(nameof(treeSyncOperationFactory));
      this._externalPackageResolver = externalPackageResolver ?? throw new ArgumentNullException(nameof(externalPackageResolver));
      this._rolesService = rolesService ?? throw new ArgumentNullException(nameof(rolesService));
      this._telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
    }

    public async Task Execute(PackageCreateTaskOptions options)
    {
      options.Validate();

      // Timing starts before configuration is read, so the reported durations include
      // configuration and module loading.
      var outerStopwatch = Stopwatch.StartNew();
      var rootConfiguration = await this._rootConfigurationManager.ResolveRootConfiguration(options.Config);
      var moduleConfigurations = await this._serializationConfigurationManager.ReadSerializationConfiguration(
        rootConfiguration,
        new ModuleGlobResolver(this._loggerFactory.CreateLogger<ModuleGlobResolver>(), this._externalPackageResolver),
        options.Include,
        options.Exclude);

      // An existing file is deleted only when Overwrite is set; without it, Validate has already
      // stopped the run.
      var outputFile = new FileInfo(options.Output);
      if (outputFile.Exists && options.Overwrite)
      {
        outputFile.Delete();
      }

      // ActivatorUtilities fills the remaining constructor arguments from the container, while the
      // write mode and output file are passed explicitly.
      using (var package = ActivatorUtilities.CreateInstance<ItemPackage>(this._container, PackageMode.Write, outputFile))
      {
        // Module configurations go into the package before any item data is written.
        await package.WriteModuleConfigurations(moduleConfigurations);

        var treeSyncOperations = this._treeSyncOperationFactory.CreateBetweenFilesAndPackage(
          package,
          moduleConfigurations,
          rootConfiguration.Serialization);

        var treeSyncOperationExecutor = new TreeSyncOperationExecutor(this._loggerFactory);
        var nodesProcessed = 0L;
        // Operations run one after another, and Item1 of each result is added to a running node
        // count held in a long.
        foreach (var treeSyncOperation in treeSyncOperations)
        {
          var operationResult = await treeSyncOperationExecutor.ExecuteTreeSyncOperation(
                 treeSyncOperation,
                 false,
                 false,
                 false,
                 SyncDirection.PushToPackage,
                 options.CancellationToken).ConfigureAwait(false);

          nodesProcessed += operationResult.Item1;
        }

        // Roles are synced after all trees have been written, into the same open package.
        var syncedRoleCount = await this._rolesService.SyncRolesWithItemPackageAsync(
          rootConfiguration,
          moduleConfigurations,
          package,
          PackageMode.Write);

        // The clock stops before FinishWritingItemData, so finishing the package is not part of
        // the reported times.
        outerStopwatch.Stop();

        // The guard also prevents division by zero. The per-role figure divides the whole elapsed
        // time, item work included, so 900ms with 3 roles prints 300.0ms/role.
        if (syncedRoleCount > 0)
        {
          this._logger.LogConsoleVerbose(string.Empty);
          this._logger.LogInformation(string.Empty);

          this._logger.LogConsoleInformation($"[Roles] Synced {syncedRoleCount} roles completed", ConsoleColor.Green);
          this._logger.LogConsoleVerbose($"Synced {syncedRoleCount} roles in {outerStopwatch.ElapsedMilliseconds}ms ({(double)outerStopwatch.ElapsedMilliseconds / syncedRoleCount:F1}ms/role)");
        }

        // Item data is finished while the package is still open, before the using block disposes
        // it.
        await package.FinishWritingItemData();

        this._logger.LogConsoleVerbose(string.Empty);
        // Math.Max keeps the per-node rate defined for an empty run: 0 items in 250ms prints
        // 250.0ms/node, and 400 items in 1200ms prints 3.0ms/node.
        this._logger.LogConsoleVerbose($"Created package of {treeSyncOperations.Count} trees in {outerStopwatch.ElapsedMilliseconds}ms ({nodesProcessed} items; {(double)outerStopwatch.ElapsedMilliseconds / Math.Max(1, nodesProcessed):F1}ms/node)");
        // Counts are sent as strings, and the event is skipped when telemetry is disabled in
        // settings.
        if (rootConfiguration.Settings.TelemetryEnabled)
        {
          await this._telemetryClient.Track(
            "PackageCreateCommand",
            new System.Collections.Generic.Dictionary<string, object>
            {
              {"itemsCount", nodesProcessed.ToString()},
              { "rolesCount", syncedRoleCount.ToString()},
            },
            options.CancellationToken);
        }
      }
    }
  }
}
