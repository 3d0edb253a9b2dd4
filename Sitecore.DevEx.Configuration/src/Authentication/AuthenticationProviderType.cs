/*
 * Selects which of two authentication flows a provider factory builds.
 */
namespace Sitecore.DevEx.Configuration.Authentication
{
  public enum AuthenticationProviderType
  {
    ClientCredentials,
    DeviceAuthorization
  }
}
