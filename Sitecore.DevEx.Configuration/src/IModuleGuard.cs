/*
 * Checks a module against a sync direction that may be absent.
 */
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Configuration
{
  public interface IModuleGuard
  {
    ModuleGuardResult IsAllowed(ModuleConfiguration moduleConfiguration, SyncDirection? direction);
  }
}
