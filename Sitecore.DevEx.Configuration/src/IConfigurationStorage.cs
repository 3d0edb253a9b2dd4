/*
 * Holds the settings, the environment configuration and the CLI assembly version, each readable
 * and replaceable by callers.
 */
using Sitecore.DevEx.Configuration.Models;
using System;

namespace Sitecore.DevEx.Configuration
{
  public interface IConfigurationStorage
  {
    Settings Settings { get; set; }

    EnvironmentConfiguration EnvironmentConfiguration { get; set; }

    Version CliAssemblyVersion { get; set; }
  }
}
