/*
 * Sends a validateScopes GraphQL query to the management service path, with the scope list as its
 * variable. The reply's validateScopes list becomes the results, and an absent reply gives an
 * empty list rather than null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GraphQL.Common.Request;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Core.Client.GraphQl.Scopes.Models;

namespace Sitecore.DevEx.Core.Client.GraphQl.Scopes
{
  public class ScopesApiClient : IScopesApiClient
  {
    private const string _validateScopes = "query ($scopes: [String]) { validateScopes(scopes: $scopes) { scope supported } }";

    private readonly ISitecoreApiClient _apiClient;

    public ScopesApiClient(ISitecoreApiClient apiClient)
    {
      _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
    }

    /// <summary>
    /// Uses the client's endpoint when it already has one, otherwise <paramref name="configuration"/>.
    /// </summary>
    public async Task<IEnumerable<ScopeValidationResult>> ValidateScopesAsync(EnvironmentConfiguration configuration, List<string> scopes, CancellationToken cancellationToken = default)
    {
      // This fills the endpoint only when none is set, so a client already pointed at an
      // environment keeps it and ignores the configuration. The configuration, once set, stays on
      // the shared client for later calls.
      _apiClient.Endpoint ??= configuration;
      var request = new GraphQLRequest
      {
        Query = _validateScopes,
        Variables = new { scopes }
      };
      return await _apiClient.RunQuery<List<ScopeValidationResult>>("/sitecore/api/management", request, "validateScopes", cancellationToken).ConfigureAwait(false)
        ?? new List<ScopeValidationResult>();
    }
  }
}
