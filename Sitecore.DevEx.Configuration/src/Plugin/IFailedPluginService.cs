/*
 * Records failed plugins by package identifier and answers whether one failed.
 */
namespace Sitecore.DevEx.Configuration.Plugin
{
  public interface IFailedPluginService
  {
    void AddFailedPlugin(string packageIdentifier);

    bool IsFailed(string packageIdentifier);
  }
}
