/*
 * Obtains OAuth client-credentials access tokens for one endpoint configuration. Login checks the
 * client ID and secret, discovers the identity provider's token endpoint, requests a token and
 * writes the token, its lifetime and the update time back onto the configuration.
 * MakeAuthenticatedRequest logs in first whenever no token is stored, then hands over to the base
 * class implementation. RefreshToken serializes logins behind a static semaphore and skips the
 * login when another caller has already replaced the token. EndpointConfiguration must be set
 * before any of these run, because its getter throws while it is unset.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration.Authentication.Clients;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Configuration.Services;

namespace Sitecore.DevEx.Configuration.Authentication
{
    public class ClientCredentialsAuthenticationProvider : OidcAuthenticationProvider
    {
        /// <summary>
        /// Static, so at most one refresh at a time runs across all instances of this class in the
        /// process. A count of 1 makes it a lock that async code can await.
        /// </summary>
        private static readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        private readonly ILogger<ClientCredentialsAuthenticationProvider> _logger;
        private EnvironmentConfiguration _endpointConfiguration;
        /// <summary>
        /// Token endpoint found by discovery. It is null until the first successful discovery and
        /// is then reused by this instance, even if EndpointConfiguration is later assigned again.
        /// </summary>
        private string _discoTokenEndpoint;

        private readonly IDiscoveryClientFactory _discoveryClientFactory;
        private readonly ITokenClientFactory _tokenClientFactory;

        public EnvironmentConfiguration EndpointConfiguration
        {
            get
            {
                return _endpointConfiguration ?? throw new ArgumentNullException(nameof(_endpointConfiguration));
            }
            set
            {
                _endpointConfiguration = value ?? throw new ArgumentNullException(nameof(value));
                // Only a configuration whose UseClientCredentials is explicitly true is accepted;
                // null or false is rejected. The field is assigned before this check runs, so
                // after the exception the rejected value is the one stored.
                if (!_endpointConfiguration.UseClientCredentials.HasValue || !_endpointConfiguration.UseClientCredentials.Value)
                {
                    throw new InvalidOperationException("Endpoint was set to use device credentials, but was passed to client credentials provider.");
                }
            }
        }

        public ClientCredentialsAuthenticationProvider(
            ILogger<ClientCredentialsAuthenticationProvider> logger,
            IDiscoveryClientFactory discoveryClientFactory,
            ITokenClientFactory tokenClientFactory,
            IUriHostValidationService uriHostValidationService) : base(logger, uriHostValidationService)
        {
            _discoveryClientFactory = discoveryClientFactory;
            _tokenClientFactory = tokenClientFactory;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public override async Task Login()
        {

            using var scope = _logger.BeginScope("ClientCredentialsLogin");
            var clientId = EndpointConfiguration.ClientId;
            // A whitespace-only ID counts as missing. The message names the endpoint, or
            // "ephemeral CLI" when the endpoint has no name.
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new NotAuthenticatedException($"Client Credentials: Client ID was not defined. Must be added to {_endpointConfiguration.Name ?? "ephemeral CLI"} endpoint.");
            }

            var clientSecret = EndpointConfiguration.ClientSecret;
            if (string.IsNullOrWhiteSpace(EndpointConfiguration.ClientSecret))
            {
                throw new NotAuthenticatedException($"Client Credentials: Client Secret was not defined. Must be added to {_endpointConfiguration.Name ?? "ephemeral CLI"} endpoint.");

            }

            if (!string.IsNullOrWhiteSpace(EndpointConfiguration.Name))
            {
                _logger.LogTrace($"Client Credentials: Client authentication parameters was not defined. Can be added to {_endpointConfiguration.Name}" +
                    $" if necessary for the IDP.");
            }

            // Discovery runs before the token request. Because its result is cached, only the
            // first Login on an instance contacts the discovery document.
            var tokenEndpoint = await DiscoverTokenEndpoint().ConfigureAwait(false);
            var response = await _tokenClientFactory.GetClient().GetTokenAsync(tokenEndpoint, clientId, clientSecret, EndpointConfiguration.Audience);
            // An error that carries an exception becomes an InvalidOperationException wrapping it.
            // An error without one becomes a NotAuthenticatedException with the provider's error
            // text.
            if (response.IsError)
            {
                if (response.Exception != null)
                {
                    throw new InvalidOperationException($"Error while getting client credentials token", response.Exception);
                }

                throw new NotAuthenticatedException($"Error while getting client credentials token: {response.Error}");
            }


            _logger.LogTrace($"Got access token, expires in {response.ExpiresIn}");
            // The lifetime and the UTC update time are stored together with the token, so readers
            // of the configuration can tell when it was issued and how long it was granted for.
            EndpointConfiguration.ExpiresIn = response.ExpiresIn;
            EndpointConfiguration.LastUpdated = DateTime.UtcNow;
            EndpointConfiguration.AccessToken = response.AccessToken;
        }

        public override async Task<HttpResponseMessage> MakeAuthenticatedRequest(
            HttpClient client,
            Func<HttpClient, Task<HttpResponseMessage>> requestAction)
        {
            // Null, empty or whitespace means no token yet. RefreshToken then performs a full
            // Login under the semaphore before the request is sent.
            if (string.IsNullOrWhiteSpace(EndpointConfiguration.AccessToken))
            {
                await RefreshToken().ConfigureAwait(false);
            }

            return await base.MakeAuthenticatedRequest(client, requestAction).ConfigureAwait(false);
        }

        /// <summary>
        /// The base class reads the token from the configuration, so a token written by Login is
        /// seen on its next read.
        /// </summary>
        protected override string CurrentAccessToken => EndpointConfiguration.AccessToken;

        protected override async Task RefreshToken()
        {
            // Captured before waiting on the semaphore. After the wait, a changed token shows that
            // another caller logged in meanwhile. For example, two requests both start with an
            // empty token: the first logs in and stores token A, and the second then sees A
            // differs from empty and returns without logging in.
            var startingToken = EndpointConfiguration.AccessToken;
            // Waits up to 120000 ms, which is two minutes, for another refresh to finish.
            if (!await _semaphoreSlim.WaitAsync(120000).ConfigureAwait(false))
            {
                throw new TimeoutException("Timed out waiting for another token refresh to complete.");
            }
            try
            {
                // In the case another thread already refreshed the token, don't do another refresh ... just proceed
                if (EndpointConfiguration.AccessToken != startingToken)
                {
                    return;
                }

                // Login itself does not take the semaphore, so calling it while the semaphore is
                // held cannot block on itself.
                await Login().ConfigureAwait(false);
                _logger.LogDebug("Updated expired client credentials access token successfully");
            }
            finally
            {
                // Reached only after a successful wait. It releases on the early return and also
                // when Login throws.
                _semaphoreSlim.Release();
            }
        }

        private async Task<string> DiscoverTokenEndpoint()
        {
            if (_discoTokenEndpoint != null)
            {
                _logger.LogTrace($"Using cached token endpoint: {_discoTokenEndpoint}");
                return _discoTokenEndpoint;
            }

            UriHostValidationService.Validate(_endpointConfiguration.Host.ToString(), "Host");
            UriHostValidationService.Validate(_endpointConfiguration.Authority.ToString(), "Authority");

            using var client = _discoveryClientFactory.GetDiscoveryClient(_endpointConfiguration.Authority.ToString());

            // Endpoint and issuer-name checks are switched off. HTTPS is required unless Insecure
            // is exactly true, so a null Insecure counts as secure.
            client.Policy.ValidateEndpoints = false;
            client.Policy.ValidateIssuerName = false;
            client.SetRequireHttps(_endpointConfiguration.Insecure != true);

            _logger.LogTrace($"Discovering token endpoint for authority {EndpointConfiguration.Authority}...");
            try
            {
                var response = await client.GetAsync().ConfigureAwait(false);
                if (response.IsError)
                {
                    if (response.Exception != null)
                    {
                        throw new InvalidOperationException("Discovery exception", response.Exception);
                    }

                    throw new NotAuthenticatedException(response.Error);
                }

                // With Insecure set, the discovered endpoint is rewritten onto the authority's own
                // scheme, host and port. Otherwise it is used as discovered.
                _discoTokenEndpoint = _endpointConfiguration.Insecure == true
                    ? GetInternalTokenEndpoint(response)
                    : response.TokenEndpoint;

                _logger.LogTrace($"Discovered token endpoint {_discoTokenEndpoint}");
            }
            catch (NotAuthenticatedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new NotAuthenticatedException($"Error discovering identity provider. Perhaps the authority hostname, {EndpointConfiguration.Authority},"
                + $" is not valid or it is not serving OpenID metadata (/.well-known/openid-configuration).", ex);
            }

            return _discoTokenEndpoint;
        }

        /// <summary>
        /// Keeps the path and query of the discovered endpoint and replaces only its scheme, host
        /// and port. For example, a discovered endpoint on a public host with path /connect/token
        /// becomes the Authority's scheme, host and port followed by /connect/token.
        /// </summary>
        private string GetInternalTokenEndpoint(DiscoveryResult disco)
        {
            // Rewrite the token endpoint to hit the authority internally (as the provided host)
            // instead of going over the internet. This can help if the client can't make connections
            // back to itself through the typical hostname.
            var builder = new UriBuilder(disco.TokenEndpoint)
            {
                Scheme = _endpointConfiguration.Authority.Scheme,
                Host = _endpointConfiguration.Authority.Host,
                Port = _endpointConfiguration.Authority.Port
            };

            return builder.ToString();
        }
    }
}
