/*
 * Produces a discovery client bound to a given authority address.
 */
namespace Sitecore.DevEx.Configuration.Authentication.Clients
{
  public interface IDiscoveryClientFactory
  {
    IDiscoveryClient GetDiscoveryClient(string authority);
  }
}
