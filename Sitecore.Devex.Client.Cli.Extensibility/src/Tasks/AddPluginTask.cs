/*
 * Runs the add-plugin command. It validates the options and asks the plugin manager to add the
 * plugin, always with overwrite on. It then resolves the configuration again and, if telemetry is
 * enabled, records the requested name and version. AddPluginAsync logs problems and returns
 * instead of throwing. So telemetry is also recorded for adds that were rejected or skipped; only
 * an exception from the add prevents it.
 */
namespace Sitecore.Devex.Client.Cli.Extensibility.Tasks
{
  using Sitecore.DevEx.Configuration;
  using Sitecore.Devex.Client.Cli.Extensibility.Services;
  using Sitecore.DevEx.Client.Tasks;
  using Sitecore.DevEx.Telemetry.Client.Abstractions;
  using System;
  using System.Collections.Generic;
  using System.Threading.Tasks;

  public class AddPluginTask
  {
    private readonly IPluginManager _pluginManager;
    private readonly IRootConfigurationManager _rootConfigurationManager;
    private readonly ITelemetryClient _telemetryClient;

    public AddPluginTask(IPluginManager pluginManager, IRootConfigurationManager configurationManager, ITelemetryClient telemetryClient)
    {
      _pluginManager = pluginManager ?? throw new ArgumentNullException(nameof(pluginManager));
      _rootConfigurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
      _telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
    }

    public async Task Execute(AddPluginTaskOptions options)
    {
      options.Validate();

      await _pluginManager.AddPluginAsync(options.Config, options.Name, options.Version);

      await TrackTelemetry(options);
    }

    private async Task TrackTelemetry(AddPluginTaskOptions options)
    {
      var rootConfiguration = await _rootConfigurationManager.ResolveRootConfiguration(options.Config);

      if (rootConfiguration.Settings.TelemetryEnabled)
      {
        await _telemetryClient.Track(
            "AddPlugin",
            new Dictionary<string, object>
            {
              { "pluginName", options.Name },
              { "pluginVersion", options.Version }
            });
      }
    }
  }
}
