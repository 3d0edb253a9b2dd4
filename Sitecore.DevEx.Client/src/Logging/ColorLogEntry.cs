/*
 * Immutable log state holding a message and optional console colours; null means no colour was
 * chosen, and ToString returns only the message.
 */
using System;

namespace Sitecore.DevEx.Client.Logging
{
  public class ColorLogEntry
  {
    public ColorLogEntry(string message, ConsoleColor? foreground = null, ConsoleColor? background = null)
    {
      this.Message = message;
      this.ForegroundColor = foreground;
      this.BackgroundColor = background;
    }

    public ConsoleColor? ForegroundColor { get; }

    public ConsoleColor? BackgroundColor { get; }

    public string Message { get; }

    public override string ToString()
    {
      return this.Message;
    }
  }
}
