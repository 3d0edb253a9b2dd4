/*
 * Defines plugin operations keyed by a configuration path: add a named, versioned plugin, list or
 * remove installed ones, get the default plugin names, and get notified after an add.
 */
namespace Sitecore.Devex.Client.Cli.Extensibility.Services
{
  using System.Collections.Generic;
  using System.Threading.Tasks;

  public interface IPluginManager
  {
    Task AddPluginAsync(string configPath, string pluginName, string pluginVersion, bool overwrite = true);

    IEnumerable<string> GetDefaultPlugins();

    Task ListOfPluginsAsync(string configPath);

    Task RemovePlugin(string configPath, string pluginName);

    event PluginEventHandler PluginAdded;
  }
}
