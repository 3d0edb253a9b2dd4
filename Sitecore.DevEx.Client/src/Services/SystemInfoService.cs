/*
 * Fetches version information from a Sitecore instance's management API over GraphQL.
 * GetSystemInfoAsync first asks the scopes client whether the env_system_info scope is supported.
 * If it is not, the method throws SmsVersionIncompatibleException. Only then does it run the fixed
 * system query against /sitecore/api/management and map the "system" field into a SystemInfoModel.
 */
using Sitecore.DevEx.Client.Models;
using Sitecore.DevEx.Core.Client.GraphQl;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sitecore.DevEx.Core.Client.GraphQl.Exceptions;
using Sitecore.DevEx.Core.Client.GraphQl.Scopes;
using Sitecore.DevEx.Core.Client.GraphQl.Scopes.Models;
using EnvironmentConfig = Sitecore.DevEx.Configuration.Models.EnvironmentConfiguration;

namespace Sitecore.DevEx.Client.Services
{
  internal class SystemInfoService : ISystemInfoService
  {
    /// <summary>
    /// The server must report this scope as supported before the system query runs.
    /// </summary>
    internal const string _systemInfoScope = "env_system_info";

    private const string _systemInfo = @"
query {
  system {
    sitecoreInfo
    managementServices {
      name
      version
    }
  }
}";

    private readonly ISitecoreApiClient _apiClient;
    private readonly IScopesApiClient _scopesApiClient;

    public SystemInfoService(ISitecoreApiClient apiClient, IScopesApiClient scopesApiClient)
    {
      _apiClient = apiClient;
      _scopesApiClient = scopesApiClient;
    }

    public async Task<SystemInfoModel> GetSystemInfoAsync(
      EnvironmentConfig configuration,
      CancellationToken cancellationToken = default)
    {
      var variables = new Dictionary<string, object>();

      // The endpoint is set only when the shared client has none yet, so a client that already has
      // an endpoint keeps it.
      _apiClient.Endpoint ??= configuration; 

      var request = new GraphQL.Common.Request.GraphQLRequest
      {
        Query = _systemInfo,
        Variables = variables,
      };

      (bool validationResult, string reason) = await ValidateScopes(configuration, cancellationToken);

      if (!validationResult)
      {
        throw new SmsVersionIncompatibleException(reason);
      }

      return await _apiClient.RunQuery<SystemInfoModel>("/sitecore/api/management", request, "system", cancellationToken);
    }

    private async Task<(bool, string)> ValidateScopes(EnvironmentConfig configuration, CancellationToken cancellationToken = default)
    {
      var requiredScopes = new List<string> { _systemInfoScope };

      var validationResult = await _scopesApiClient.ValidateScopesAsync(configuration, requiredScopes, cancellationToken);

      // All over an empty result is true, so if the scopes client returns no entries, validation
      // passes.
      if (validationResult.All(scope => scope.Supported))
        return (true, string.Empty);

      return (false, @"The ""sitecore environment info"" is not supported by your Sitecore Management Service, please update it to 5.2.* version or upper.");
    }
  }
}
