/*
 * Exception type for a failed GraphQL availability check. It offers the standard constructor set,
 * including the protected serialization constructor that the [Serializable] attribute relies on.
 */
using System;
using System.Runtime.Serialization;

namespace Sitecore.DevEx.Core.Client.GraphQl
{
  [Serializable]
  public class CheckGraphQLAvailabilityException : Exception, IMessageOnlyException
  {
    public CheckGraphQLAvailabilityException()
    {
    }

    public CheckGraphQLAvailabilityException(string message) : base(message)
    {
    }

    public CheckGraphQLAvailabilityException(string message, Exception innerException) : base(message, innerException)
    {
    }

    protected CheckGraphQLAvailabilityException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
  }
}
