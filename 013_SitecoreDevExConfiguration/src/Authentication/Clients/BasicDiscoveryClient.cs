using IdentityModel.Client;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
namespace Sitecore.DevEx.Configuration.Authentication.Clients
{
  /// <summary>
  /// Wraps the IdentityModel discovery client so callers get a DiscoveryResult and can toggle the
  /// HTTPS requirement through IDiscoveryClient.
  /// </summary>
  public class BasicDiscoveryClient : IdentityModel.Client.DiscoveryClient, IDiscoveryClient, IDisposable
  {
    public BasicDiscoveryClient(string authority, HttpMessageHandler innerHandler = null)
      : base(authority, innerHandler)
    {
    }

    async Task<DiscoveryResult> IDiscoveryClient.GetAsync(CancellationToken cancellationToken)
    {
      return new DiscoveryResult(await this.GetAsync(cancellationToken).ConfigureAwait(false));
    }

    public override async Task<DiscoveryResponse> GetAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
      // Falls back to the client's own authority when the policy has none, so issuer checks on the
      // metadata have an authority to compare against.
      if (string.IsNullOrWhiteSpace((this.Policy.Authority)))
        this.Policy.Authority = this.Authority;
      // Non-secure URLs are refused before any request is made, and the failure comes back as an
      // error response rather than an exception.
      if (!DiscoveryEndpoint.IsSecureScheme(new Uri(this.Url), this.Policy))
        return new DiscoveryResponse(new InvalidOperationException("HTTPS required"), "Error connecting to " + this.Url);
      try
      {
        HttpResponseMessage response = await this.Client.GetAsync(this.Url, cancellationToken).ConfigureAwait(false);
        string text = null;
        // A response may have no body, so text stays null and the DiscoveryResponse is built with
        // null content.
        if (response.Content != null)
          text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        // Failed status codes keep the body text for diagnostics. Only successful responses are
        // parsed against the policy.
        return !response.IsSuccessStatusCode ? new DiscoveryResponse(response.StatusCode, "Error connecting to " + this.Url + ": " + response.ReasonPhrase, text) : new DiscoveryResponse(text, this.Policy);
      }
      catch (Exception ex)
      {
        // Any failure from the request or body read is returned as an error response, so callers
        // check IsError instead of catching.
        string message = "Error connecting to " + this.Url;
        return new DiscoveryResponse(ex, message);
      }
    }

    /// <summary>
    /// Call this before GetAsync, because the scheme check reads the policy at request time.
    /// </summary>
    public void SetRequireHttps(bool isRequired)
    {
      this.Policy.RequireHttps = isRequired;
    }

    DiscoveryPolicy IDiscoveryClient.Policy
    {
      get
      {
        return this.Policy;
      }
    }
  }
}
