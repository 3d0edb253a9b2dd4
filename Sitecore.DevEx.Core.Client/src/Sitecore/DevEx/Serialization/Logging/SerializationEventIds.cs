using Microsoft.Extensions.Logging;

namespace Sitecore.DevEx.Serialization.Logging
{
  /// <summary>
  /// Event ids of the management service client's log entries.
  /// </summary>
  public static class SerializationEventIds
  {
    public static readonly EventId SitecoreApiQuery = new EventId(2000, nameof(SitecoreApiQuery));

    public static readonly EventId SitecoreVersionComparing = new EventId(2001, nameof(SitecoreVersionComparing));
  }
}
