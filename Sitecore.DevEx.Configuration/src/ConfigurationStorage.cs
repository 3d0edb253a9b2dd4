/*
 * Holds the loaded settings, the environment configuration and the CLI assembly version as
 * settable properties that other components share.
 */
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Configuration
{
  public class ConfigurationStorage : IConfigurationStorage
  {
    public Settings Settings { get; set; }

    public EnvironmentConfiguration EnvironmentConfiguration { get; set; }

    public System.Version CliAssemblyVersion { get; set; }
  }
}
