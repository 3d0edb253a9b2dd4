/*
 * Runs the list-plugins command. It validates the options, prints the configured plugins through
 * the plugin manager, and then resolves the configuration again. If telemetry is enabled there, it
 * records a "ListOfPlugins" event with no properties. An exception while listing skips the
 * telemetry call, because both steps run in order in the same method.
 */
namespace Sitecore.Devex.Client.Cli.Extensibility.Tasks
{
  using Sitecore.DevEx.Configuration;
  using Sitecore.Devex.Client.Cli.Extensibility.Services;
  using Sitecore.DevEx.Client.Tasks;
  using Sitecore.DevEx.Telemetry.Client.Abstractions;
  using System;
  using System.Threading.Tasks;

  public class ListOfPluginsTask
  {
    private readonly IPluginManager _pluginManager;
    private readonly IRootConfigurationManager _rootConfigurationManager;
    private readonly ITelemetryClient _telemetryClient;

    public ListOfPluginsTask(IPluginManager pluginManager, IRootConfigurationManager configurationManager, ITelemetryClient telemetryClient)
    {
      _pluginManager = pluginManager ?? throw new ArgumentNullException(nameof(pluginManager));
      _rootConfigurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
      _telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
    }

    public async Task Execute(ListOfPluginsTaskOptions options)
    {
      options.Validate();

      await _pluginManager.ListOfPluginsAsync(options.Config);

      await TrackTelemetry(options);
    }

    private async Task TrackTelemetry(ListOfPluginsTaskOptions options)
    {
      var rootConfiguration = await _rootConfigurationManager.ResolveRootConfiguration(options.Config);

      if (rootConfiguration.Settings.TelemetryEnabled)
      {
        await _telemetryClient.Track(
            "ListOfPlugins",
            null);
      }
    }
  }
}
