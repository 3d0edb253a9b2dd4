// Stand-in for the GraphQL.Client 1.x library (GraphQL.Common.Response), which NuGet does not serve.
namespace GraphQL.Common.Response
{
  /// <summary>
  /// A GraphQL reply. Data is the "data" object as read (a Newtonsoft JToken), or null.
  /// </summary>
  public class GraphQLResponse
  {
    public object Data { get; set; }

    public GraphQLError[] Errors { get; set; }
  }

  public class GraphQLError
  {
    public string Message { get; set; }
  }
}
