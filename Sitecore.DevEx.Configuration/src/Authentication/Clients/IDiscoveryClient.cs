/*
 * Contract for fetching discovery results under a DiscoveryPolicy whose HTTPS requirement can be
 * switched. Implementations are disposable.
 */
using IdentityModel.Client;
using System;
using System.Threading;
using System.Threading.Tasks;
namespace Sitecore.DevEx.Configuration.Authentication.Clients
{
  public interface IDiscoveryClient : IDisposable
  {
    DiscoveryPolicy Policy { get; }

    Task<DiscoveryResult> GetAsync(CancellationToken cancellationToken = default(CancellationToken));

    void SetRequireHttps(bool isRequired);
  }
}
