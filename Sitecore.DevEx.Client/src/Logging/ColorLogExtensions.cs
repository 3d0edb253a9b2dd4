/*
 * Extension methods that log a message to an ILogger as a ColorLogEntry, so a console sink can
 * colour it. The three short overloads fix the event id to 0 and forward to the full LogConsole.
 * That overload fills in a default colour for warnings and errors, then calls ILogger.Log with a
 * formatter that adds a newline.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Sitecore.DevEx.Client.Logging
{
  public static class ColorLogExtensions
  {
    /// <summary>
    /// Verbose maps to LogLevel.Debug, so these messages show only where Debug is enabled.
    /// </summary>
    public static void LogConsoleVerbose(this ILogger logger, string message, ConsoleColor? foregroundColor = null, ConsoleColor? backgroundColor = null)
    {
      logger.LogConsole(LogLevel.Debug, new EventId(0, null), message, foregroundColor, backgroundColor);
    }

    public static void LogConsoleInformation(this ILogger logger, string message, ConsoleColor? foregroundColor = null, ConsoleColor? backgroundColor = null)
    {
      logger.LogConsole(LogLevel.Information, new EventId(0, null), message, foregroundColor, backgroundColor);
    }

    public static void LogConsole(this ILogger logger, LogLevel level, string message, ConsoleColor? foregroundColor = null, ConsoleColor? backgroundColor = null)
    {
      logger.LogConsole(level, new EventId(0, null), message, foregroundColor, backgroundColor);
    }

    public static void LogConsole(this ILogger logger, LogLevel level, EventId eventId, string message, ConsoleColor? foregroundColor = null, ConsoleColor? backgroundColor = null)
    {
      // Defaults apply only when the caller gave no foreground: Warning turns yellow and Error
      // red, while an explicit colour is kept.
      if (level == LogLevel.Warning && !foregroundColor.HasValue)
      {
        foregroundColor = ConsoleColor.Yellow;
      }

      if (level == LogLevel.Error && !foregroundColor.HasValue)
      {
        foregroundColor = ConsoleColor.Red;
      }

      logger.Log(level, eventId, new ColorLogEntry(message, foregroundColor, backgroundColor), null, Formatter);
    }

    /// <summary>
    /// The exception argument is ignored and takes no part in the text, and the message always ends
    /// with the platform newline.
    /// </summary>
    private static string Formatter(ColorLogEntry entry, Exception exception) => entry.Message + Environment.NewLine;
  }
}
