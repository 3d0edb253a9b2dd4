/*
 * Prints the name of the default environment. Execute validates the options, resolves the root
 * configuration for the config path and looks up the environment named by its DefaultEnvironment.
 * It writes that environment's Name to the console log, then records a telemetry event only when
 * telemetry is enabled in the settings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Telemetry.Client.Abstractions;

namespace Sitecore.DevEx.Client.Tasks.Environment
{
  public class CurrentEnvironmentTask
  {
    private readonly IRootConfigurationManager _rootConfigurationManager;
    private readonly IEnvironmentConfigurationProvider _environmentConfigurationProvider;
    private readonly ILogger _logger;
    private readonly ITelemetryClient _telemetryClient;

    public CurrentEnvironmentTask(
      IRootConfigurationManager rootConfigurationManager,
      IEnvironmentConfigurationProvider environmentConfigurationProvider,
      ILoggerFactory loggerFactory,
      ITelemetryClient telemetryClient)
    {
      _rootConfigurationManager = rootConfigurationManager;
      _environmentConfigurationProvider = environmentConfigurationProvider;
      _telemetryClient = telemetryClient;
      _logger = loggerFactory.CreateLogger<CurrentEnvironmentTask>();
    }

    public async Task Execute(
      CurrentEnvironmentTaskOptions options)
    {
      options.Validate();

      var rootConfiguration = await _rootConfigurationManager.ResolveRootConfiguration(options.Config);
      EnvironmentConfiguration environmentConfiguration = await _environmentConfigurationProvider
          .GetEnvironmentConfigurationAsync(options.Config, rootConfiguration.DefaultEnvironment);

      // Prints the resolved configuration's Name rather than the stored DefaultEnvironment text,
      // so the output is whatever the provider returns for that key.
      _logger.LogConsoleInformation(environmentConfiguration.Name);

      if (rootConfiguration.Settings.TelemetryEnabled)
      {
        // No properties are attached; the cast fixes which Track overload receives the null.
        await _telemetryClient.Track("CurrentEnvironment", (Dictionary<string, object>)null);
      }
    }
  }
}
