/*
 * Returns a new BasicTokenClient on each call, so no instance is shared.
 */
namespace Sitecore.DevEx.Configuration.Authentication.Clients
{
  public class TokenClientFactory : ITokenClientFactory
  {
    public ITokenClient GetClient()
    {
      return new BasicTokenClient();
    }
  }
}
