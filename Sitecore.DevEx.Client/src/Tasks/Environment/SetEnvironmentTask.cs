/*
 * Changes which environment is the default in the root configuration. Execute validates the
 * options, resolves the root configuration and asks the provider for the named environment. It
 * stores that environment's name as DefaultEnvironment and saves the root configuration, logging
 * before and after. It then tracks telemetry if that is enabled.
 */
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Configuration;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Telemetry.Client.Abstractions;

namespace Sitecore.DevEx.Client.Tasks.Environment
{
  public class SetEnvironmentTask
  {
    private readonly IRootConfigurationManager _rootConfigurationManager;
    private readonly IEnvironmentConfigurationProvider _environmentConfigurationProvider;
    private readonly ILogger _logger;
    private readonly ITelemetryClient _telemetryClient;

    public SetEnvironmentTask(
      IRootConfigurationManager rootConfigurationManager,
      IEnvironmentConfigurationProvider environmentConfigurationProvider,
      ILoggerFactory loggerFactory,
      ITelemetryClient telemetryClient)
    {
      _rootConfigurationManager = rootConfigurationManager;
      _environmentConfigurationProvider = environmentConfigurationProvider;
      _telemetryClient = telemetryClient;
      _logger = loggerFactory.CreateLogger<SetEnvironmentTask>();
    }

    public async Task Execute(
      SetEnvironmentTaskOptions options)
    {
      options.Validate();

      // Logged before the lookup, so this message appears even if the switch then fails.
      _logger.LogConsoleInformation($"Switching default environment to {options.EnvironmentName}...");

      var rootConfiguration = await _rootConfigurationManager.ResolveRootConfiguration(options.Config);
      // The lookup runs before anything is saved, so an exception from the provider leaves the
      // stored default unchanged.
      EnvironmentConfiguration environmentConfiguration = await _environmentConfigurationProvider
          .GetEnvironmentConfigurationAsync(options.Config, options.EnvironmentName);

      // Prefers the resolved configuration's name over the typed one, falling back to the option
      // only when that name is null.
      rootConfiguration.DefaultEnvironment = environmentConfiguration.Name ?? options.EnvironmentName;

      await _rootConfigurationManager.SaveRootConfiguration(rootConfiguration).ConfigureAwait(false);

      _logger.LogConsoleInformation($"Default environment has been switched.");

      if (rootConfiguration.Settings.TelemetryEnabled)
      {
        await _telemetryClient.Track("SetEnvironment", (Dictionary<string, object>)null);
      }
    }
  }
}
