using GraphQL.Client.Http;
using GraphQL.Common.Exceptions;
using GraphQL.Common.Request;
using GraphQL.Common.Response;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Core.Client.GraphQl.Interfaces;
using Sitecore.DevEx.Core.Client.JsonSettingsStrategy;
using Sitecore.DevEx.JsonSettings;
using Sitecore.DevEx.Serialization.Logging;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Core.Client.GraphQl
{
  public class SitecoreApiClient : ISitecoreApiClient
  {
    /// <summary>
    /// The named HttpClient this client sends through; ContainerExtensions.AddSitecoreApiClient
    /// configures it.
    /// </summary>
    public const string HttpClientName = "Sitecore.Serialization";

    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger _logger;
    private readonly ISerializer<JsonSerializerSettings, JsonConverter> _serializer;
    private readonly IHttpMiddleware<HttpClient> _httpMiddleware;

    /// <summary>
    /// Shared by all instances and bumped with Interlocked, so request ids in trace logs stay
    /// unique across threads.
    /// </summary>
    private static long _requestCount;

    public SitecoreApiClient(IHttpClientFactory httpClientFactory, ILogger<SitecoreApiClient> logger, ISerializer<JsonSerializerSettings, JsonConverter> serializer, IHttpMiddleware<HttpClient> httpMiddleware)
    {
      _httpMiddleware = httpMiddleware;
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
      _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
      // Every conversion in this client uses the client strategy's converters.
      _serializer = serializer.Configure<ClientConfigurationStrategy>();
    }

    /// <summary>
    /// Gets or sets the endpoint to use for executing GraphQL queries.
    /// </summary>
    public EnvironmentConfiguration? Endpoint { get; set; }

    /// <summary>
    /// Asynchronously execute the specified query against the GraphQL service, throwing an exception if any GraphQL error is returned.
    /// </summary>
    /// <typeparam name="T">The expected response type.</typeparam>
    /// <param name="servicePath">The service path on the client's GraphQL endpoint to execute the query against.</param>
    /// <param name="request">The GraphQL request to execute.</param>
    /// <param name="responseDataTokenToSelect">Token in the response data to return, will be deserialized into <typeparamref name="T"/>.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    public virtual async Task<T?> RunQuery<T>(string servicePath, GraphQLRequest request, string responseDataTokenToSelect, CancellationToken cancellationToken = default(CancellationToken)) where T : class
    {
      // Errors in the reply have already thrown here, since assertNoErrors defaults to true.
      GraphQLResponse response = await RunQuery(servicePath, request, cancellationToken: cancellationToken).ConfigureAwait(false);
      try
      {
        return _serializer.ConvertToObject<T>(responseDataTokenToSelect, response.Data);
      }
      catch (Exception ex)
      {
        // The query, variables and full response are logged only at Trace level, before the parse
        // error is rethrown.
        if (_logger.IsEnabled(LogLevel.Trace))
        {
          _logger.LogTrace(SerializationEventIds.SitecoreApiQuery, $"Error occurred parsing GraphQL response to {typeof(T)}: {ex.Message} (will be rethrown)");
          _logger.LogTrace(SerializationEventIds.SitecoreApiQuery, "Query: " + request.Query);
          _logger.LogTrace(SerializationEventIds.SitecoreApiQuery, $"Query variables: {_serializer.SerializeIndentedFormatting(request.Variables)}");
          _logger.LogTrace(SerializationEventIds.SitecoreApiQuery, "Query response: " + _serializer.SerializeIndentedFormatting(response));
        }
        // A bare throw keeps the original stack trace.
        throw;
      }
    }

    /// <summary>
    /// Asynchronously execute the specified query against the GraphQL service.
    /// </summary>
    /// <param name="servicePath">The service path on the client's GraphQL endpoint to execute the query against.</param>
    /// <param name="request">The GraphQL request to execute.</param>
    /// <param name="assertNoErrors">If true, a <see cref="GraphQLException"/> will be thrown for any error in the response.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    public async Task<GraphQLResponse> RunQuery(string servicePath, GraphQLRequest request, bool assertNoErrors = true, CancellationToken cancellationToken = default(CancellationToken))
    {
      // Endpoint has to be set before any query; there is no default.
      if (Endpoint == null)
      {
        throw new InvalidOperationException("GraphQL endpoint was not set.");
      }

      // The stopwatch and request id are only set when tracing is on; the later Trace check reads
      // sw with ! on that basis.
      Stopwatch? sw = null;
      long requestId = 0;
      if (_logger.IsEnabled(LogLevel.Trace))
      {
        sw = Stopwatch.StartNew();
        requestId = Interlocked.Increment(ref _requestCount);

        _logger.LogTrace(SerializationEventIds.SitecoreApiQuery, $"Sending GraphQL request {requestId}");
      }

      GraphQLResponse? response = null;

      // Each call gets a fresh client from the factory, so header changes from the middleware
      // apply only to this client.
      var httpClient = _httpClientFactory.CreateClient(HttpClientName);
      _httpMiddleware.Process(httpClient);

      // The endpoint wraps the send with authentication; the callback returns a synthetic 200
      // because the real reply is captured in response.
      await Endpoint.MakeAuthenticatedRequest(httpClient, async httpClient =>
        {
          var graphQLClient = new GraphQLHttpClient(HttpClientOptionFactory.Create(Endpoint, httpClient, servicePath));
          response = await graphQLClient.SendQueryAsync(request, cancellationToken).ConfigureAwait(false);
          return new HttpResponseMessage(HttpStatusCode.OK);
        })
        .ConfigureAwait(false);

      if (_logger.IsEnabled(LogLevel.Trace))
      {
        _logger.LogTrace(SerializationEventIds.SitecoreApiQuery, $"Request {requestId} returned in {sw!.ElapsedMilliseconds}ms");
      }

      // A reply with null or empty Errors counts as success.
      if (assertNoErrors && response!.Errors != null && response.Errors.Length > 0)
      {
        if (_logger.IsEnabled(LogLevel.Trace))
        {
          _logger.LogTrace(SerializationEventIds.SitecoreApiQuery, $"GraphQL error occurred while executing query {requestId}: {response.Errors.Length} errors ({response.Errors[0].Message}, ...)");
          _logger.LogTrace(SerializationEventIds.SitecoreApiQuery, $"Query {requestId}: {request.Query}");
          _logger.LogTrace(SerializationEventIds.SitecoreApiQuery, $"Query {requestId} variables: {_serializer.SerializeIndentedFormatting(request.Variables)}");
          _logger.LogTrace(SerializationEventIds.SitecoreApiQuery, $"Query {requestId} response: {_serializer.SerializeIndentedFormatting(response)}");
        }

        // One error is thrown as a GraphQLException; two or more are wrapped together in an
        // AggregateException.
        if (response.Errors.Length == 1)
        {
          throw new GraphQL.Common.Exceptions.GraphQLException(response.Errors[0]);
        }

        throw new AggregateException(response.Errors.Select(error => new GraphQL.Common.Exceptions.GraphQLException(error)));
      }
      return response;
    }
  }
}
