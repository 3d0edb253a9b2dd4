/*
 * Keeps serialized item files in step with a Sitecore instance by pulling changes as they are
 * detected. Execute resolves the root, module and environment configuration and builds
 * pull-direction tree sync operations between Sitecore and the files. It then either runs an
 * initial pull or only initializes the operations. Next it points the injected API client at the
 * environment and creates a single SitecoreWatcher shared by every operation. One console-logging
 * operation watcher per operation is started on the thread pool, and all of them use one linked
 * cancellation source. Execute completes only when every watcher task has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Client.Tasks;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;
using Sitecore.DevEx.Serialization.Client.Watch;
using Sitecore.DevEx.Core.Client.GraphQl;
using Sitecore.DevEx.Telemetry.Client.Abstractions;

namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
	/// <summary>
	/// Emits console-specific logging on top of the basic (much like the CommandPrinter class)
	/// </summary>
	public class WatchTask
	{
		private readonly IRootConfigurationManager _rootConfigurationManager;
		private readonly IEnvironmentConfigurationProvider _environmentConfigurationProvider;
		private readonly ISerializationModuleConfigurationManager _serializationConfigurationManager;
		private readonly ISerializationFormatter _serializationFormatter;
		private readonly ILogger<WatchTask> _logger;
		private readonly ILoggerFactory _loggerFactory;
		/// <summary>
		/// Its Endpoint is assigned in Execute before the client is handed to the SitecoreWatcher.
		/// </summary>
		private readonly ISitecoreApiClient _sitecoreInstanceApiClient;
		private readonly ITreeSyncOperationFactory _treeSyncOperationFactory;
		private readonly IExternalPackageResolver _externalPackageResolver;
		private readonly ITelemetryClient _telemetryClient;
		
		public WatchTask(
			ITreeSyncOperationFactory treeSyncOperationFactory,
			ISitecoreApiClient sitecoreInstanceApiClient,
			ILoggerFactory loggerFactory,
			IRootConfigurationManager rootConfigurationManager,
			ISerializationModuleConfigurationManager serializationConfigurationManager,
			ISerializationFormatter serializationFormatter,
			IExternalPackageResolver externalPackageResolver,
			IEnvironmentConfigurationProvider configurationProvider,
			ITelemetryClient telemetryClient)
		{
			_treeSyncOperationFactory = treeSyncOperationFactory ?? throw new ArgumentNullException(nameof(treeSyncOperationFactory));
			_sitecoreInstanceApiClient = sitecoreInstanceApiClient ?? throw new ArgumentNullException(nameof(sitecoreInstanceApiClient));
			_loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
			_logger = _loggerFactory.CreateLogger<WatchTask>();
			_rootConfigurationManager = rootConfigurationManager ?? throw new ArgumentNullException(nameof(rootConfigurationManager));
			_serializationConfigurationManager = serializationConfigurationManager ?? throw new ArgumentNullException(nameof(serializationConfigurationManager));
			_serializationFormatter = serializationFormatter ?? throw new ArgumentNullException(nameof(serializationFormatter));
			_externalPackageResolver = externalPackageResolver ?? throw new ArgumentNullException(nameof(externalPackageResolver));
			_environmentConfigurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
			_telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
		}

		public async Task Execute(WatchTaskOptions options)
		{
			// Validation comes first so a missing Config fails before any configuration is read.
			options.Validate();
			var rootConfiguration = await _rootConfigurationManager
				.ResolveRootConfiguration(options.Config);

			SerializationModuleConfigurationCollection moduleConfigurations = await _serializationConfigurationManager.ReadSerializationConfiguration(
				rootConfiguration,
				new ModuleGlobResolver(_loggerFactory.CreateLogger<ModuleGlobResolver>(),_externalPackageResolver),
				options.Include,
				options.Exclude);

			// The environment is looked up from the same config path plus EnvironmentName;
			// WatchTaskOptions.ValidateOptions calls Default with "default" for that name.
			EnvironmentConfiguration environmentConfiguration = await _environmentConfigurationProvider
				.GetEnvironmentConfigurationAsync(options.Config, options.EnvironmentName);

			// get all tree sync ops we want to execute
			TreeSyncOperationCollection treeSyncOperations = _treeSyncOperationFactory.CreateBetweenSitecoreAndFiles(
				environmentConfiguration,
				moduleConfigurations,
				rootConfiguration.Serialization, 
				syncDirection: SyncDirection.Pull, 
				cloneReferences: false);

			// do initial sync execution to make sure Sitecore is up to date
			if (!options.SkipPull)
			{
				// This pull runs before any watcher starts, so the watchers begin from the state
				// the pull leaves behind.
				_logger.LogConsoleInformation("Watch is running a pull to ensure initial consistency...", ConsoleColor.Cyan);
				var operationExecutor = new TreeSyncOperationExecutor(_loggerFactory);
				// All operations pull concurrently. Item2 of each result is summed, for example 0,
				// 3 and 0 give 3, and any positive total causes every operation to be
				// re-initialized.
				var results = await Task.WhenAll(treeSyncOperations.Select(op => operationExecutor.ExecuteTreeSyncOperation(op, false, true, false, SyncDirection.Pull, options.CancellationToken)).ToArray()).ConfigureAwait(false);
				if (results.Sum(r => r.Item2) > 0)
				{
					// we need to re-init any ops because our references and indexes may have been affected
					await Task.WhenAll(treeSyncOperations.Select(op => op.Initialize(options.CancellationToken)).ToArray()).ConfigureAwait(false);
				}
			}
			else
			{
				// With SkipPull set, the operations are still initialized, so they are ready
				// before the watchers below use them.
				await Task.WhenAll(treeSyncOperations.Select(op => op.Initialize(options.CancellationToken)).ToArray()).ConfigureAwait(false);
			}

			// start watching for DB changes
			var watchTasks = new List<Task>();
			// This must happen before the SitecoreWatcher below receives the client.
			_sitecoreInstanceApiClient.Endpoint = environmentConfiguration;

			// The source is linked to the caller's token, so outside cancellation stops watching.
			// The source itself is passed to the SitecoreWatcher and to every operation watcher,
			// so any of them can cancel it for all.
			var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(options.CancellationToken);

			// A single SitecoreWatcher is shared by all operation watchers created in the loop.
			var watcher = new SitecoreWatcher(
				2000,
				_sitecoreInstanceApiClient,
				_loggerFactory.CreateLogger<SitecoreWatcher>(),
				cancellationTokenSource);
			foreach (var operation in treeSyncOperations)
			{
				var operationWatcher = new ConsoleEnhancedTreeSyncOperationWatcher(operation, watcher, _loggerFactory, _serializationFormatter);
				// Task.Run puts each watcher on the thread pool. Because the token is passed, a
				// task that has not started yet when cancellation happens is cancelled rather than
				// run.
				watchTasks.Add(Task.Run(() => operationWatcher.StartWatching(options.AllowFileChanges, cancellationTokenSource), cancellationTokenSource.Token));
			}

			_logger.LogConsoleInformation("Watcher is online! Changes made to serialized items will be automatically pulled.", ConsoleColor.Magenta);

			// Telemetry records SkipPull and is sent only after the watchers have started, so it
			// does not delay them.
			if (rootConfiguration.Settings.TelemetryEnabled)
			{
				await _telemetryClient.Track(
					"WatchCommand",
					new Dictionary<string, object>
					{
						{ "skipPull", options.SkipPull }
					},
					options.CancellationToken);
			}

			// Execute stays pending while any watcher runs. Once all have ended, any faulted or
			// cancelled watcher makes this await throw.
			await Task.WhenAll(watchTasks).ConfigureAwait(false);
		}
		
		/// <summary>
		/// An operation watcher named after its operation that prints each discovered command to
		/// the console through CommandPrinter.
		/// </summary>
		private class ConsoleEnhancedTreeSyncOperationWatcher : TreeSyncOperationWatcher
		{
			private readonly ILogger<ConsoleEnhancedTreeSyncOperationWatcher> _logger;

			public ConsoleEnhancedTreeSyncOperationWatcher(TreeSyncOperation operation, SitecoreWatcher watcher, ILoggerFactory loggerFactory, ISerializationFormatter formatter) : base(operation.Name, operation, watcher, loggerFactory, formatter)
			{
				_logger = loggerFactory.CreateLogger<ConsoleEnhancedTreeSyncOperationWatcher>();
			}

			/// <summary>
			/// Overrides the base hook and prints commands one by one in enumeration order. An
			/// empty sequence prints nothing.
			/// </summary>
			protected override void PrintDiscoveredCommands(IEnumerable<IItemCommand> commands)
			{
				foreach (var command in commands)
				{
					CommandPrinter.PrintDiscoveredCommand(command, _logger);
				}
			}
		}
	}
}
