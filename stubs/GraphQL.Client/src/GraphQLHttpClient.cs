// Stand-in for the GraphQL.Client 1.x library (GraphQL.Client.Http), which NuGet does not serve.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GraphQL.Common.Request;
using GraphQL.Common.Response;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GraphQL.Client.Http
{
  public class GraphQLHttpClientOptions
  {
    /// <summary>
    /// The GraphQL endpoint the requests are POSTed to.
    /// </summary>
    public Uri EndPoint { get; set; }

    /// <summary>
    /// The client that sends the requests, with its headers and handlers; the GraphQL client does
    /// not dispose it.
    /// </summary>
    public HttpClient HttpClient { get; set; }
  }

  public class GraphQLHttpClient
  {
    public GraphQLHttpClient(GraphQLHttpClientOptions options)
    {
      Options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public GraphQLHttpClientOptions Options { get; }

    /// <summary>
    /// Variables go out as GraphQL inputs are named: camelCase members, enums by name.
    /// </summary>
    private static readonly JsonSerializer VariablesSerializer = JsonSerializer.Create(new JsonSerializerSettings
    {
      ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
      Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() }
    });

    /// <summary>
    /// POSTs {"query", "variables", "operationName"} as JSON and reads back {"data", "errors"}. A
    /// reply with an error status throws <see cref="GraphQLHttpException"/>, unless its body is a
    /// GraphQL reply that carries errors; that reply is returned so the errors can be reported.
    /// </summary>
    public async Task<GraphQLResponse> SendQueryAsync(GraphQLRequest request, CancellationToken cancellationToken = default)
    {
      var body = new JObject
      {
        ["query"] = request.Query,
        ["variables"] = request.Variables == null ? JValue.CreateNull() : JToken.FromObject(request.Variables, VariablesSerializer),
        ["operationName"] = request.OperationName
      };
      using (var content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json"))
      using (HttpResponseMessage httpResponse = await Options.HttpClient.PostAsync(Options.EndPoint, content, cancellationToken).ConfigureAwait(false))
      {
        string text = httpResponse.Content == null ? null : await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
        GraphQLResponse response = TryRead(text);
        if (httpResponse.IsSuccessStatusCode)
          return response ?? throw new GraphQLHttpException(httpResponse, "The reply is not a GraphQL response.");
        if (response?.Errors != null && response.Errors.Length > 0)
          return response;
        throw new GraphQLHttpException(httpResponse);
      }
    }

    private static GraphQLResponse TryRead(string text)
    {
      try
      {
        return string.IsNullOrWhiteSpace(text) ? null : JsonConvert.DeserializeObject<GraphQLResponse>(text);
      }
      catch (JsonException)
      {
        return null;
      }
    }
  }

  /// <summary>
  /// The server answered with an error status (or a body that is no GraphQL reply).
  /// </summary>
  public class GraphQLHttpException : Exception
  {
    public GraphQLHttpException(HttpResponseMessage httpResponseMessage, string detail = null)
      : base($"Unexpected HTTP response {(int)httpResponseMessage.StatusCode} ({httpResponseMessage.ReasonPhrase}) from {httpResponseMessage.RequestMessage?.RequestUri}." + (detail == null ? string.Empty : " " + detail))
    {
      HttpResponseMessage = httpResponseMessage;
    }

    public HttpResponseMessage HttpResponseMessage { get; }
  }
}
