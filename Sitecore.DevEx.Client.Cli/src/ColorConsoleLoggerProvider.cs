/*
 * Acts as both the provider and the only logger it hands out, so every category shares one
 * instance. Each message picks its colours, sets them on the console, writes one line and resets
 * them, all under one static lock so that lines and colours from concurrent callers do not mix.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions.Internal;
using Sitecore.DevEx.Client.Logging;

namespace Sitecore.DevEx.Client.Cli
{
    /// <summary>
    /// Writes log messages to the console: a <see cref="ColorLogEntry"/> in its colours, warnings
    /// in yellow and errors in red. The levels are filtered by the logger factory.
    /// </summary>
    internal sealed class ColorConsoleLoggerProvider : ILoggerProvider, ILogger
    {
        private static readonly object Lock = new object();

        /// <summary>
        /// Returning this for any category means the category name never appears in the output.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => this;

        public IDisposable BeginScope<TState>(TState state) => NullScope.Instance;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            var entry = state as ColorLogEntry;
            var message = entry?.Message ?? formatter(state, exception);
            // A ColorLogEntry's own foreground wins; otherwise Error and Critical give red,
            // Warning gives yellow, and other levels give null, e.g. Information with a plain
            // message changes no colour.
            var foreground = entry?.ForegroundColor
                ?? (logLevel == LogLevel.Error || logLevel == LogLevel.Critical ? ConsoleColor.Red : logLevel == LogLevel.Warning ? ConsoleColor.Yellow : (ConsoleColor?)null);
            lock (Lock)
            {
                if (foreground.HasValue)
                    Console.ForegroundColor = foreground.Value;
                if (entry?.BackgroundColor != null)
                    Console.BackgroundColor = entry.BackgroundColor.Value;
                // The exception text is appended on its own line only for messages that are not a
                // ColorLogEntry.
                Console.Out.WriteLine(exception == null || entry != null ? message : message + Environment.NewLine + exception);
                // Resetting only when a colour was set leaves the console untouched for plain
                // messages.
                if (foreground.HasValue || entry?.BackgroundColor != null)
                    Console.ResetColor();
            }
        }

        public void Dispose()
        {
        }
    }
}
