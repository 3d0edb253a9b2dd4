/*
 * Installs every default plugin at one version. When Version is blank, the version of the current
 * assembly is used instead. Plugins are added one at a time, in the order GetDefaultPlugins
 * returns them, passing the caller's Overwrite flag. A plugin that is rejected is logged by the
 * manager, and the loop continues with the next. Telemetry records options.Version as given, not
 * the resolved version, so a blank value is sent when the assembly version was used.
 */
namespace Sitecore.Devex.Client.Cli.Extensibility.Tasks
{
  using System;
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using Sitecore.DevEx.Configuration;
  using Sitecore.Devex.Client.Cli.Extensibility.Services;
  using Sitecore.DevEx.Client.Services;
  using Sitecore.DevEx.Client.Tasks;
  using Sitecore.DevEx.Telemetry.Client.Abstractions;

  public class PluginInitTask
  {
    private readonly IPluginManager _pluginManager;
    private readonly IAssemblyService _assemblyService;
    private readonly IRootConfigurationManager _rootConfigurationManager;
    private readonly ITelemetryClient _telemetryClient;

    public PluginInitTask(IPluginManager pluginManager, IAssemblyService assemblyService, IRootConfigurationManager configurationManager, ITelemetryClient telemetryClient)
    {
      _pluginManager = pluginManager ?? throw new ArgumentNullException(nameof(pluginManager));
      _assemblyService = assemblyService ?? throw new ArgumentNullException(nameof(assemblyService));
      _rootConfigurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
      _telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
    }

    public async Task Execute(PluginInitTaskOptions options)
    {
      options.Validate();

      // A null, empty or whitespace Version falls back to the assembly version.
      var version = !string.IsNullOrWhiteSpace(options.Version) ? options.Version : _assemblyService.GetCurrentAssemblyVersion();
      foreach (var pluginName in _pluginManager.GetDefaultPlugins())
      {
        await _pluginManager.AddPluginAsync(options.Config, pluginName, version, options.Overwrite);
      }

      await TrackTelemetry(options);
    }

    private async Task TrackTelemetry(PluginInitTaskOptions options)
    {
      var rootConfiguration = await _rootConfigurationManager.ResolveRootConfiguration(options.Config);

      if (rootConfiguration.Settings.TelemetryEnabled)
      {
        await _telemetryClient.Track(
            "PluginInit",
            new Dictionary<string, object>
            {
              { "version", options.Version },
              { "overwrite", options.Overwrite }
            });
      }
    }
  }
}
