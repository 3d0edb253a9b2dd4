/*
 * Runs the remove-plugin command. It validates the options, asks the plugin manager to remove
 * every entry for the name, and then resolves the configuration again. If telemetry is enabled, it
 * records the requested name. A name that is not installed is only logged by the manager, so
 * telemetry is still recorded in that case.
 */
namespace Sitecore.Devex.Client.Cli.Extensibility.Tasks
{
  using System;
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using Sitecore.DevEx.Configuration;
  using Sitecore.Devex.Client.Cli.Extensibility.Services;
  using Sitecore.DevEx.Client.Tasks;
  using Sitecore.DevEx.Telemetry.Client.Abstractions;

  public class RemovePluginTask
  {
    private readonly IPluginManager _pluginManager;
    private readonly IRootConfigurationManager _rootConfigurationManager;
    private readonly ITelemetryClient _telemetryClient;

    public RemovePluginTask(
      IPluginManager pluginManager,
      IRootConfigurationManager configurationManager,
      ITelemetryClient telemetryClient)
    {
      _pluginManager = pluginManager ?? throw new ArgumentNullException(nameof(pluginManager));
      _rootConfigurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
      _telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
    }

    public async Task Execute(RemovePluginTaskOptions options)
    {
      options.Validate();

      await _pluginManager.RemovePlugin(options.Config, options.Name);

      await TrackTelemetry(options);
    }

    private async Task TrackTelemetry(RemovePluginTaskOptions options)
    {
      var rootConfiguration = await _rootConfigurationManager.ResolveRootConfiguration(options.Config);

      if (rootConfiguration.Settings.TelemetryEnabled)
      {
        await _telemetryClient.Track(
            "RemovePlugin",
            new Dictionary<string, object>
            {
              { "pluginName", options.Name }
            });
      }
    }
  }
}
