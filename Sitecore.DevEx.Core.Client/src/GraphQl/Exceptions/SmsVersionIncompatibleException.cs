using System;

namespace Sitecore.DevEx.Core.Client.GraphQl.Exceptions
{
  /// <summary>
  /// The Sitecore Management Service does not match this CLI; the message tells what to update.
  /// </summary>
  public class SmsVersionIncompatibleException : Exception, IMessageOnlyException
  {
    public SmsVersionIncompatibleException(string message)
      : base(message)
    {
    }
  }
}
