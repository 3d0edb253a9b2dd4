/*
 * Declares the handler signature used by the PluginAdded event.
 */
namespace Sitecore.Devex.Client.Cli.Extensibility.Services
{
  public delegate void PluginEventHandler(PluginAddedEventArgs args);
}
