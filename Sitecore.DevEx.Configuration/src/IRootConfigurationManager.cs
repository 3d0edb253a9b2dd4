using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Configuration
{
  public interface IRootConfigurationManager
  {
    /// <summary>
    /// Resolves the configuration from the given directory.
    /// </summary>
    Task<RootConfiguration> ResolveRootConfiguration(string currentDirectory);

    /// <summary>
    /// Reads configuration from the specific file.
    /// </summary>
    Task<RootConfiguration> ReadRootConfiguration(string rootConfigurationPath);

    /// <summary>
    /// Reads configuration from the streams.
    /// </summary>
    Task<RootConfiguration> ReadRootConfiguration(Stream rootConfigurationStream, Stream userConfigurationStream = null, string filePath = null);

    /// <summary>
    /// Saves the configuration to the file system.
    /// </summary>
    Task SaveRootConfiguration(RootConfiguration configurationToSave);

    /// <summary>
    /// Saves the configuration to the given streams.
    /// </summary>
    Task SaveRootConfiguration(RootConfiguration configurationToSave, Stream outputStream, Stream userConfigOutputStream);

    /// <summary>
    /// Reads the named environment endpoints, keyed by name, for the project found from
    /// currentDirectory.
    /// </summary>
    Task<IDictionary<string, EnvironmentConfiguration>> ReadEndpointsConfiguration(string currentDirectory);

    /// <summary>
    /// Writes the endpoint map for the project found from currentDirectory.
    /// </summary>
    Task SaveEndpointConfiguration(IDictionary<string, EnvironmentConfiguration> endpoints, string currentDirectory);

    /// <summary>
    /// Like the overload without settings, but with explicit manager settings applied to the
    /// resolution.
    /// </summary>
    Task<RootConfiguration> ResolveRootConfiguration(string currentDirectory, RootConfigurationManagerSettings settings);

    /// <summary>
    /// Returns a manager instance so calls can be chained.
    /// </summary>
    IRootConfigurationManager SetConfigurationManagerSettings(RootConfigurationManagerSettings settings);
  }
}
