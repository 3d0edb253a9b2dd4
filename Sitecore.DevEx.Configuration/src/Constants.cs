/*
 * Shared constants: the five default plugin names, all under the Sitecore.DevEx.Extensibility
 * prefix, and the default environment name.
 */
namespace Sitecore.DevEx.Configuration
{
  public static class Constants
  {
    public static readonly string[] DefaultPluginsCollection = new[]
      {"Sitecore.DevEx.Extensibility.Serialization", "Sitecore.DevEx.Extensibility.Publishing",
        "Sitecore.DevEx.Extensibility.Indexing", "Sitecore.DevEx.Extensibility.ResourcePackage", "Sitecore.DevEx.Extensibility.Database"};

    public static readonly string DefaultEnvironmentName = "default";
  }
}
