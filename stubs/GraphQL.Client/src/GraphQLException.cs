// Stand-in for the GraphQL.Client 1.x library (GraphQL.Common.Exceptions), which NuGet does not serve.
using System;
using GraphQL.Common.Response;

namespace GraphQL.Common.Exceptions
{
  /// <summary>
  /// An error the server reported in a GraphQL reply; the message is the error's message.
  /// </summary>
  public class GraphQLException : Exception
  {
    public GraphQLException(GraphQLError graphQLError)
      : base(graphQLError?.Message)
    {
      GraphQLError = graphQLError;
    }

    public GraphQLError GraphQLError { get; }
  }
}
