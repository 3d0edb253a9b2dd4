/*
 * Builds the authentication provider of the chosen type for one environment's configuration.
 */
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Configuration.Authentication
{
  public interface IAuthenticationProviderFactory
  {
    IAuthenticationProvider GetAuthenticationProvider(AuthenticationProviderType type, EnvironmentConfiguration configuration);
  }
}
