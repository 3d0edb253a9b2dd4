/*
 * Holds a module's name and version string, filled from query results.
 */
namespace Sitecore.DevEx.Client.Models
{
  public class ModuleInfoModel
  {
    public string Name { get; set; }

    public string Version { get; set; }
  }
}
