/*
 * In-memory root configuration holding environments, module paths, plugins, serialization options
 * and general settings. Each collection or object is created empty on first read, so the getters
 * never return null. Validate names every environment after its dictionary key and then validates
 * it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sitecore.DevEx.Configuration.Models
{
  public class RootConfiguration
  {
    private IDictionary<string, EnvironmentConfiguration> _environments;
    private IReadOnlyList<string> _modules;
    private SerializationRootConfiguration _serialization;
    private IReadOnlyList<string> _plugins;
    private Settings _settings;
    private string _defaultEnvironment;

    [JsonIgnore]
    public string PhysicalPath { get; set; }

    public IDictionary<string, EnvironmentConfiguration> Environments
    {
      // Keys compare ignoring case, so "Dev" and "dev" address the same environment.
      get => _environments ?? (_environments = new Dictionary<string, EnvironmentConfiguration>(StringComparer.OrdinalIgnoreCase));
      set => _environments = value;
    }

    public IReadOnlyList<string> Modules
    {
      get => _modules ?? (_modules = new string[0]);
      set => _modules = value;
    }

    public SerializationRootConfiguration Serialization
    {
      get => _serialization ?? (_serialization = new SerializationRootConfiguration());
      set => _serialization = value;
    }

    public IReadOnlyList<string> Plugins
    {
      get => _plugins ?? (_plugins = new string[0]);
      set => _plugins = value;
    }

    public Settings Settings
    {
      get => _settings ?? (_settings = new Settings());
      set => _settings = value;
    }

    /// <summary>
    /// Not serialized; falls back to Constants.DefaultEnvironmentName whenever no value has been
    /// set.
    /// </summary>
    [JsonIgnore]
    public string DefaultEnvironment
    {
      get => _defaultEnvironment ?? Constants.DefaultEnvironmentName;
      set => _defaultEnvironment = value;
    }

    public void Validate()
    {
      foreach (KeyValuePair<string, EnvironmentConfiguration> environment in Environments)
      {
        // The name must be assigned before Validate, which throws on a blank name; the first
        // invalid environment throws and stops the loop.
        environment.Value.Name = environment.Key;
        environment.Value.Validate();
      }
    }
  }
}
