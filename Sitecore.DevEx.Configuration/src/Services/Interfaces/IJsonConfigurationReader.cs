/*
 * Finds the configuration path from the arguments and lists the plugins declared in that
 * configuration.
 */
using System.Collections.Generic;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Configuration.Services.Interfaces
{
  public interface IJsonConfigurationReader
  {
    string DetermineConfigPath(string[] args);

    IEnumerable<PluginInfo> GetPluginsFromSitecoreJson(string configPath);
  }
}
