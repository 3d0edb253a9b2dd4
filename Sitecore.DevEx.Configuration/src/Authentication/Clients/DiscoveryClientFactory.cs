/*
 * Creates a BasicDiscoveryClient for an authority, using the default HTTP handler.
 */
namespace Sitecore.DevEx.Configuration.Authentication.Clients
{
  public class DiscoveryClientFactory : IDiscoveryClientFactory
  {
    public IDiscoveryClient GetDiscoveryClient(string authority)
    {
      return new BasicDiscoveryClient(authority, null);
    }
  }
}
