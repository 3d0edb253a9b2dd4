using System.Threading;
using System.Threading.Tasks;
using GraphQL.Common.Request;
using GraphQL.Common.Response;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Core.Client.GraphQl
{
  /// <summary>
  /// Runs GraphQL requests against the Sitecore Management Service of <see cref="Endpoint"/>.
  /// </summary>
  public interface ISitecoreApiClient
  {
    EnvironmentConfiguration? Endpoint { get; set; }

    /// <summary>
    /// Runs the request, throws for any GraphQL error, and converts data.&lt;token&gt; into
    /// <typeparamref name="T"/>.
    /// </summary>
    Task<T?> RunQuery<T>(string servicePath, GraphQLRequest request, string responseDataTokenToSelect, CancellationToken cancellationToken = default) where T : class;

    /// <summary>
    /// Runs the request; with <paramref name="assertNoErrors"/> a GraphQL error throws.
    /// </summary>
    Task<GraphQLResponse> RunQuery(string servicePath, GraphQLRequest request, bool assertNoErrors = true, CancellationToken cancellationToken = default);
  }
}
