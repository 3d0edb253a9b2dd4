using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Core.Client.GraphQl.Scopes.Models;

namespace Sitecore.DevEx.Core.Client.GraphQl.Scopes
{
  public interface IScopesApiClient
  {
    /// <summary>
    /// Asks the management service which of the scopes it supports.
    /// </summary>
    Task<IEnumerable<ScopeValidationResult>> ValidateScopesAsync(EnvironmentConfiguration configuration, List<string> scopes, CancellationToken cancellationToken = default);
  }
}
