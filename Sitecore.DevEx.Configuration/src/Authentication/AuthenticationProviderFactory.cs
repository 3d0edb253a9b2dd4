/*
 * Picks the authentication provider for an endpoint by resolving a concrete provider from the
 * dependency-injection container and attaching the endpoint configuration to it before returning
 * it. Only the client-credentials and device-authorization types are handled. Any other type
 * returns null, so callers must check the result before using it.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration.Authentication.Clients;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Configuration.Authentication
{
    public class AuthenticationProviderFactory: IAuthenticationProviderFactory
    {
        
        private readonly IServiceProvider _serviceProvider;
        public AuthenticationProviderFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }
        public IAuthenticationProvider GetAuthenticationProvider(AuthenticationProviderType type, EnvironmentConfiguration configuration)
        {
            switch (type)
            {
                case AuthenticationProviderType.ClientCredentials:
                    var clientCredentialsProvider = _serviceProvider.GetService<ClientCredentialsAuthenticationProvider>();
                    // Assigning EndpointConfiguration runs the provider's setter checks, which
                    // throw if the configuration is null or if its UseClientCredentials flag does
                    // not match this provider type.
                    clientCredentialsProvider.EndpointConfiguration = configuration;
                    return clientCredentialsProvider;
                case AuthenticationProviderType.DeviceAuthorization:
                    var deviceProvider = _serviceProvider.GetService<DeviceAuthorizationProvider>();
                    deviceProvider.EndpointConfiguration = configuration;
                    return deviceProvider;
                default:
                    return null;
            }
        }
       
    }
}
