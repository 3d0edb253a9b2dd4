/*
 * Validates serialized item files against the serialization module configuration, and optionally
 * attempts repairs. Execute checks the options and resolves the root configuration from the config
 * path. It then reads the module configurations filtered by include and exclude, and builds tree
 * sync operations that involve files only. Every operation is validated in turn; a failure clears
 * a shared result flag instead of stopping the loop, so problems from all operations are logged. A
 * failed run throws ValidationFailedException, whose message depends on Fix. A successful run
 * optionally sends telemetry and logs a success line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Client.Tasks;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Telemetry.Client.Abstractions;

namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
	public class ValidateTask
	{
		private readonly IRootConfigurationManager _rootConfigurationManager;
		private readonly ISerializationModuleConfigurationManager _serializationConfigurationManager;
		private readonly ILoggerFactory _loggerFactory;
		private readonly ILogger _logger;
		private readonly ITreeSyncOperationFactory _treeSyncOperationFactory;
		private readonly IExternalPackageResolver _externalPackageResolver;
		private readonly ITelemetryClient _telemetryClient;

		public ValidateTask(
			IRootConfigurationManager rootConfigurationManager,
			ISerializationModuleConfigurationManager serializationConfigurationManager,
			ITreeSyncOperationFactory treeSyncOperationFactory,
			ILoggerFactory loggerFactory,
			IExternalPackageResolver externalPackageResolver,
			ITelemetryClient telemetryClient)
		{
			_rootConfigurationManager = rootConfigurationManager ?? throw new ArgumentNullException(nameof(rootConfigurationManager));
			_serializationConfigurationManager = serializationConfigurationManager ?? throw new ArgumentNullException(nameof(serializationConfigurationManager));
			_loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
			// The logger is created from the factory; the factory is also kept to build loggers
			// for ModuleGlobResolver and TreeSyncOperationExecutor during Execute.
			_logger = loggerFactory.CreateLogger<ValidateTask>();
			_treeSyncOperationFactory = treeSyncOperationFactory ?? throw new ArgumentNullException(nameof(treeSyncOperationFactory));
			_externalPackageResolver = externalPackageResolver ?? throw new ArgumentNullException(nameof(externalPackageResolver));
			_telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
		}

		public async Task Execute(ValidateTaskOptions options)
		{
			// Checks the options before any configuration is loaded; ValidateTaskOptions marks
			// Config as required.
			options.Validate();

			// Without Fix, validation only reports problems, and a yellow warning says so up
			// front.
			if (!options.Fix)
			{
				_logger.LogConsoleInformation("Read-only validation is active. No fixes will be made.", ConsoleColor.Yellow);
			}

			// The timing covers configuration loading and all validations, and is shown only at
			// verbose level.
			Stopwatch outerStopwatch = Stopwatch.StartNew();
			var rootConfiguration = await _rootConfigurationManager
				.ResolveRootConfiguration(options.Config);

			// A new ModuleGlobResolver is built for each run from its own logger and the injected
			// external package resolver.
			SerializationModuleConfigurationCollection serializationConfigs = await _serializationConfigurationManager.ReadSerializationConfiguration(
				rootConfiguration,
				new ModuleGlobResolver(_loggerFactory.CreateLogger<ModuleGlobResolver>(), _externalPackageResolver),
				options.Include,
				options.Exclude);

			// The flag starts true and can only go to false, so a single failing operation fails
			// the whole run.
			bool overallResult = true;

			// get all tree sync ops we want to execute
			var operations = _treeSyncOperationFactory.CreateWithFilesOnly(serializationConfigs, rootConfiguration.Serialization);
			// One executor is shared by all operations in this run.
			var operationExecutor = new TreeSyncOperationExecutor(_loggerFactory);

			foreach (TreeSyncOperation operation in operations)
			{
				// Operations are awaited one after another, not in parallel. Fix is forwarded so
				// the executor may repair, and the options' cancellation token reaches each call.
				bool result = await operationExecutor.ExecuteTreeSyncOperationValidation(operation, options.Fix, false, options.CancellationToken);
				if (!result)
				{
					overallResult = false;
				}
			}

			outerStopwatch.Stop();

			// Empty strings log blank lines that separate the summary from the per-operation
			// output.
			_logger.LogConsoleVerbose(string.Empty);
			_logger.LogConsoleVerbose($"Validation complete in {outerStopwatch.ElapsedMilliseconds}ms");
			_logger.LogConsoleInformation(string.Empty);

			if (!overallResult)
			{
				// If Fix was requested and errors remain, the executor could not resolve them, so
				// manual steps are suggested.
				if (options.Fix)
				{
					throw new ValidationFailedException("Unresolvable errors were detected. Review preceding log entries to determine manual remediation; clearing serialized items and doing a fresh pull may be the simplest option if possible.");
				}

				// With Fix off, no repair was tried, so the message points the user to the fix
				// parameter.
				throw new ValidationFailedException("Errors were detected, but no attempt was made to fix them. Pass the fix parameter to attempt fixing.");
			}

			// Both failure branches throw first, so telemetry is sent only for successful runs,
			// and validateResult is always true when tracked.
			if (rootConfiguration.Settings.TelemetryEnabled)
			{
				await _telemetryClient.Track(
					"ValidateCommand",
					new Dictionary<string, object>
					{
					{ "validateResult", overallResult },
					},
					options.CancellationToken);
			}

			_logger.LogConsoleInformation("No errors were detected.", ConsoleColor.Green);
		}
	}
}
