/*
 * Result shape of the system query: instance info plus the management-service module.
 */
namespace Sitecore.DevEx.Client.Models
{
  public class SystemInfoModel
  {
    public string SitecoreInfo { get; set; }

    public ModuleInfoModel ManagementServices { get; set; }
  }
}
