/*
 * Holds one flag, UseCache, for the root configuration manager.
 */
namespace Sitecore.DevEx.Configuration.Models
{
  public class RootConfigurationManagerSettings
  {
    public bool UseCache { get; set; }
  }
}
