/*
 * Carries the PluginInfo of a plugin that was just added.
 */
namespace Sitecore.Devex.Client.Cli.Extensibility.Services
{
  using Sitecore.DevEx.Configuration.Models;

  public class PluginAddedEventArgs
  {
    public PluginInfo PluginInfo { get; set; }
  }
}
