/*
 * Connects a named environment to a reference environment through the reference-environment
 * service and reports the outcome on the console. It then sends a "Connect" telemetry event when
 * the resolved root configuration enables telemetry. The root configuration is resolved only after
 * the connect call, so if that call throws, no telemetry is sent.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Client.Services;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Extensions;
using Sitecore.DevEx.Telemetry.Client.Abstractions;

namespace Sitecore.DevEx.Client.Tasks
{
    public class ConnectTask
    {
        private readonly IReferenceEnvironmentService _referenceIEnvironmentService;
        private readonly IRootConfigurationManager _rootConfigurationManager;
        private readonly ITelemetryClient _telemetryClient;
        private readonly ILogger<ConnectTask> _logger;

        public ConnectTask(ILoggerFactory loggerFactory,
            IReferenceEnvironmentService referenceIEnvironmentService,
            IRootConfigurationManager rootConfigurationManager,
            ITelemetryClient telemetryClient)
        {
            _referenceIEnvironmentService = referenceIEnvironmentService ?? throw new ArgumentNullException(nameof(referenceIEnvironmentService));
            _rootConfigurationManager = rootConfigurationManager ?? throw new ArgumentNullException(nameof(rootConfigurationManager));
            _telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
            _logger = loggerFactory.CreateLogger<ConnectTask>();
            _telemetryClient = telemetryClient;
        }

        /// <summary>
        /// options is used as given; Validate is not called here.
        /// </summary>
        public async Task Execute(ConnectTaskOptions options)
        {
            _logger.LogTrace($"Connecting to environment {options.Ref}...");

            // The boolean result only selects which message is shown: true is reported as an
            // update of the environment, false as a new connection to options.Ref.
            if (await _referenceIEnvironmentService.ConnectToEnvironment(options))
            {
                _logger.LogConsoleInformation($"Environment '{options.EnvironmentName}' has been updated", ConsoleColor.Yellow);
            }
            else
            {
                _logger.LogConsoleInformation($"Environment '{options.EnvironmentName}' has been connected to '{options.Ref}' environment", ConsoleColor.DarkGreen);
            }

            // This is resolved from options.Config after connecting, so the telemetry flag
            // reflects the configuration as it stands at that point.
            var rootConfiguration = await _rootConfigurationManager.ResolveRootConfiguration(options.Config);

            if (rootConfiguration.Settings.TelemetryEnabled)
            {
                await _telemetryClient.Track("Connect");
            }
        }
    }
}
