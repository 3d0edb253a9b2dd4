/*
 * Obtains a token from an endpoint using the client id, secret and audience.
 */
using System.Threading.Tasks;

namespace Sitecore.DevEx.Configuration.Authentication.Clients
{
  public interface ITokenClient
  {
    Task<TokenResult> GetTokenAsync(string tokenEndpoint, string clientId, string clientSecret, string audience);
  }
}
