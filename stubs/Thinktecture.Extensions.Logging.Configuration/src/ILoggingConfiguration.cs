// Stand-in for Thinktecture.Extensions.Logging.Configuration, which NuGet does not serve.
using Microsoft.Extensions.Logging;

namespace Thinktecture.Extensions.Configuration
{
  /// <summary>
  /// Changes log levels while the program runs.
  /// </summary>
  public interface ILoggingConfiguration
  {
    /// <summary>
    /// Sets the lowest level let through for the category (all when null) and provider (all when
    /// null), replacing an earlier level set for the same pair.
    /// </summary>
    void SetLevel(LogLevel level, string category = null, string provider = null);
  }
}
