/*
 * Requests an OAuth client-credentials token from a given endpoint and wraps the IdentityModel
 * response in a TokenResult. GetTokenAsync builds the request from the client id and secret.
 * GetParameters supplies the extra form parameters, adding an audience entry only when one is
 * given.
 */
using IdentityModel.Client;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Configuration.Authentication.Clients
{
  public class BasicTokenClient : ITokenClient
  {
    public async Task<TokenResult> GetTokenAsync(string tokenEndpoint, string clientId, string clientSecret, string audience)
    {
      HttpClient httpClient = new HttpClient();

      ClientCredentialsTokenRequest tokenRequest = new ClientCredentialsTokenRequest
      {
        Address = tokenEndpoint,
        ClientId = clientId,
        ClientSecret = clientSecret,
        Parameters = GetParameters(audience)
      };

      TokenResponse tokenResponse = await httpClient.RequestClientCredentialsTokenAsync(tokenRequest).ConfigureAwait(false);

      return new TokenResult(tokenResponse);
    }

    private IDictionary<string, string> GetParameters(string audience)
    {
      // A null or empty audience yields an empty dictionary, so the request carries no audience
      // field.
      if (!string.IsNullOrEmpty(audience))
      {
        return new Dictionary<string, string>
              {
                  { "audience", audience }
              };
      }

      return new Dictionary<string, string>();
    }
  }
}
