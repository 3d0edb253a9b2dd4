/*
 * Takes plugins and returns those it ensures are valid; visible only inside this assembly.
 */
using System.Collections.Generic;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Configuration.Validation.Interfaces
{
  internal interface IPluginValidator
  {
    IEnumerable<PluginInfo> EnsureValidPlugins(IEnumerable<PluginInfo> plugins);
  }
}
