/*
 * Returns a token client used to request access tokens.
 */
namespace Sitecore.DevEx.Configuration.Authentication.Clients
{
  public interface ITokenClientFactory
  {
    ITokenClient GetClient();
  }
}
