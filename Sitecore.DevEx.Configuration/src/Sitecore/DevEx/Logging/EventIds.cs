using Microsoft.Extensions.Logging;

namespace Sitecore.DevEx.Logging
{
  /// <summary>
  /// Event ids shared by the command-line parts.
  /// </summary>
  public static class EventIds
  {
    /// <summary>
    /// An error reported to the user as a message.
    /// </summary>
    public static readonly EventId ApplicationError = new EventId(1000, nameof(ApplicationError));
  }
}
