using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration.Authentication.Clients;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Configuration.Authentication
{
    public class AuthenticationProviderFactory: IAuthenticationProviderFactory
    {
        
        private readonly IServiceProvider _serviceCollection;
        public AuthenticationProviderFactory(IServiceProvider serviceCollection)
        {
            _serviceCollection = serviceCollection;
        }
        public IAuthenticationProvider GetAuthenticationProvider(AuthenticationProviderType type, EnvironmentConfiguration configuration)
        {
            // Each provider comes from the container and has its configuration set before it is
            // returned; a setter throws if the endpoint's credential mode does not match.
            switch (type)
            {
                case AuthenticationProviderType.ClientCredentials:
                    var cCProvider = _serviceCollection.GetService<ClientCredentialsAuthenticationProvider>();
                    cCProvider.EndpointConfiguration = configuration;
                    return cCProvider;
                case AuthenticationProviderType.DeviceAuthorization:
                    var deviceProvider = _serviceCollection.GetService<DeviceAuthorizationProvider>();
                    deviceProvider.EndpointConfiguration = configuration;
                    return deviceProvider;
                default:
                    // Unknown provider types give null, so callers have to check before use.
                    return null;
            }
        }
       
    }
}
