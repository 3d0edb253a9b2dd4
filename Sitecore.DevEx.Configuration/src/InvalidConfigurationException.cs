/*
 * Exception thrown for a missing, empty or unparsable configuration file, optionally wrapping the
 * parse error; it implements IMessageOnlyException.
 */
using System;

namespace Sitecore.DevEx.Configuration
{
  public class InvalidConfigurationException : Exception, IMessageOnlyException
  {
    public InvalidConfigurationException(string message)
      : base(message)
    {
    }

    public InvalidConfigurationException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}
