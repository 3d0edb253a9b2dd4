// Stand-in for the GraphQL.Client 1.x library (GraphQL.Common.Request), which NuGet does not serve.
namespace GraphQL.Common.Request
{
  /// <summary>
  /// One GraphQL operation, sent as {"query", "variables", "operationName"}.
  /// </summary>
  public class GraphQLRequest
  {
    public string Query { get; set; }

    /// <summary>
    /// Any object Newtonsoft.Json can write: a dictionary or an anonymous object.
    /// </summary>
    public object Variables { get; set; }

    public string OperationName { get; set; }
  }
}
