namespace Sitecore.DevEx.Configuration.Models
{
  /// <summary>
  /// The direction of a synchronization, used by the module guard.
  /// </summary>
  public enum SyncDirection
  {
    Push,
    Pull
  }
}
