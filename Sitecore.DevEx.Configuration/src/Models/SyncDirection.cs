namespace Sitecore.DevEx.Configuration.Models
{
  /// <summary>
  /// The direction of a synchronization, used by the module guard and the serialization engine. The
  /// aliases name the same two directions as the callers see them; PushToPackage writes a package.
  /// </summary>
  public enum SyncDirection
  {
    Push,
    Pull,
    PushToPackage,
    SerializedToSitecore = Push,
    TargetEnvironment = Push,
    SitecoreToSerialized = Pull,
    SourceEnvironment = Pull
  }
}
