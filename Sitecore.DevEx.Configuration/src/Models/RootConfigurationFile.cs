/*
 * JSON shape of the root file: schema path, modules, plugins, serialization and settings, but no
 * environments. CopyTo and ReadFrom move these four values by reference between this shape and a
 * RootConfiguration.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Sitecore.DevEx.Configuration.Models
{
  internal class RootConfigurationFile : IPublicJsonSchema
  {
    private IReadOnlyList<string> _modules;
    private IReadOnlyList<string> _plugins;

    [JsonProperty("$schema")]
    public string Schema { get; set; } = "./.sitecore/schemas/RootConfigurationFile.schema.json";

    /// <summary>
    /// The annotations demand at least one module entry.
    /// </summary>
    [Required, MinLength(1)]
    public IReadOnlyList<string> Modules
    {
      get => _modules ?? (_modules = new string[0]);
      set => _modules = value;
    }

    public IReadOnlyList<string> Plugins
    {
      get => _plugins ?? (_plugins = new string[0]);
      set => _plugins = value;
    }

    public SerializationRootConfiguration Serialization { get; set; }

    public Settings Settings { get; set; }

    public void CopyTo(RootConfiguration configuration)
    {
      configuration.Modules = Modules;
      // A null Serialization or Settings is harmless here, because the RootConfiguration getters
      // replace null with a new default on the next read.
      configuration.Serialization = Serialization;
      configuration.Plugins = Plugins;
      configuration.Settings = Settings;
    }

    public static RootConfigurationFile ReadFrom(RootConfiguration configuration)
    {
      // Reads through the RootConfiguration getters, so none of the four values is null.
      return new RootConfigurationFile
      {
        Modules = configuration.Modules,
        Serialization = configuration.Serialization,
        Plugins = configuration.Plugins,
        Settings = configuration.Settings
      };
    }
  }
}
