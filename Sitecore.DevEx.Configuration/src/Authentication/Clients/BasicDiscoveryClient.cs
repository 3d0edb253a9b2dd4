using IdentityModel.Client;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
namespace Sitecore.DevEx.Configuration.Authentication.Clients
{
  /// <summary>
  /// Wraps the IdentityModel discovery request so callers get a DiscoveryResult and can toggle the
  /// HTTPS requirement through IDiscoveryClient.
  /// </summary>
  public class BasicDiscoveryClient : IDiscoveryClient, IDisposable
  {
    private readonly HttpClient _client;

    public BasicDiscoveryClient(string authority, HttpMessageHandler innerHandler = null)
    {
      Authority = authority ?? throw new ArgumentNullException(nameof(authority));
      _client = new HttpClient(innerHandler ?? new HttpClientHandler());
    }

    public string Authority { get; }

    public DiscoveryPolicy Policy { get; } = new DiscoveryPolicy();

    async Task<DiscoveryResult> IDiscoveryClient.GetAsync(CancellationToken cancellationToken)
    {
      return new DiscoveryResult(await this.GetAsync(cancellationToken).ConfigureAwait(false));
    }

    /// <summary>
    /// Reads the discovery document of the authority under the policy. The policy takes the
    /// authority when it has none, so issuer checks have one to compare against. Non-secure URLs
    /// are refused before any request, and every failure (refused scheme, error status, transport
    /// error) comes back as an error response rather than an exception.
    /// </summary>
    public Task<DiscoveryDocumentResponse> GetAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
      return _client.GetDiscoveryDocumentAsync(new DiscoveryDocumentRequest
      {
        Address = Authority,
        Policy = Policy
      }, cancellationToken);
    }

    /// <summary>
    /// Call this before GetAsync, because the scheme check reads the policy at request time.
    /// </summary>
    public void SetRequireHttps(bool isRequired)
    {
      this.Policy.RequireHttps = isRequired;
    }

    public void Dispose()
    {
      _client.Dispose();
    }
  }
}
