namespace Sitecore.DevEx
{
  /// <summary>
  /// Marks an exception whose message alone is what the user needs to see: the command line
  /// prints only the message for it, without a stack trace.
  /// </summary>
  public interface IMessageOnlyException
  {
  }
}
