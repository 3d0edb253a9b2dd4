/*
 * Pass-or-fail outcome with a message explaining it.
 */
namespace Sitecore.DevEx.Configuration.Models
{
  public class ModuleGuardResult
  {
    public bool Success { get; set; }

    public string Message { get; set; }
  }
}
