/*
 * Holds what a server reports for one command: its name, success and log messages. A failed result
 * becomes an exception whose text names the command and joins all message texts with spaces; a
 * null message list leaves only the name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace Sitecore.DevEx.Serialization.Client.Datasources.Sc.Execution
{
  /// <summary>
  /// What the server reports for one command it carried out.
  /// </summary>
  public class OperationResult
  {
    public string Name { get; set; }

    public bool Success { get; set; }

    public IEnumerable<Msg> Messages { get; set; } = new List<Msg>();

    public class Msg
    {
      public LogLevel LogLevel { get; set; }

      public string Message { get; set; }

      public EventId EventID { get; set; }
    }
  }

  public class SitecoreCommandExecutionException : Exception, IMessageOnlyException
  {
    public SitecoreCommandExecutionException(OperationResult result)
      : base($"{result.Name} failed on the server: {string.Join(" ", (result.Messages ?? Enumerable.Empty<OperationResult.Msg>()).Select(m => m.Message))}")
    {
      Result = result;
    }

    public OperationResult Result { get; }
  }
}
