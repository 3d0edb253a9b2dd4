/*
 * Runs the OAuth device authorization flow for one endpoint configuration and keeps its tokens
 * fresh. Login asks the device endpoint for a user code, logs it and tries to open the
 * verification page in a browser. It then polls the token endpoint until the user finishes, and
 * stores the access token, refresh token, lifetime and time on the configuration. RefreshToken
 * trades the stored refresh token for new tokens under a static semaphore, then reports the old
 * and new values to each registered ITokenChangedListener. Discovery goes through a cache built
 * whenever EndpointConfiguration is set, so that setter must run before any other member.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.Client;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Configuration.Services;

namespace Sitecore.DevEx.Configuration.Authentication
{
    public class DeviceAuthorizationProvider : OidcAuthenticationProvider
    {
        private readonly IEnumerable<ITokenChangedListener> _listeners;
        private readonly ILogger _logger;

        private EnvironmentConfiguration _endpointConfiguration;
        /// <summary>
        /// Rebuilt on every EndpointConfiguration assignment, so discovery results never carry over
        /// from a previous endpoint. It is null until the first assignment.
        /// </summary>
        private IDiscoveryCache _cache;

        /// <summary>
        /// Static fields belong to their declaring class, so this semaphore is separate from the
        /// client-credentials provider's semaphore. It serializes refreshes only among device
        /// providers.
        /// </summary>
        private static readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        protected override string CurrentAccessToken => EndpointConfiguration.AccessToken;

        public EnvironmentConfiguration EndpointConfiguration
        {
            get
            {
                return _endpointConfiguration ?? throw new ArgumentNullException(nameof(_endpointConfiguration));
            }

            set
            {
                _endpointConfiguration = value ?? throw new ArgumentNullException(nameof(value));
                // A null Authority gives the cache a null address. The cache is built before the
                // UseClientCredentials check, so it is replaced even when the value is then
                // rejected.
                _cache = new DiscoveryCache(value.Authority?.ToString(), policy: new DiscoveryPolicy { ValidateIssuerName = false });
                // Unlike the client-credentials provider, a null flag is accepted here. Only an
                // explicit true is rejected.
                if (_endpointConfiguration.UseClientCredentials.HasValue)
                {
                    if (_endpointConfiguration.UseClientCredentials.Value)
                    {
                        throw new InvalidOperationException("Endpoint was set to use client credentials, but was passed to device credentials provider.");
                    }
                }
            }
        }

        public DeviceAuthorizationProvider(
            ILogger<DeviceAuthorizationProvider> logger,
            IEnumerable<ITokenChangedListener> listeners,
            IUriHostValidationService uriHostValidationService) : base(logger, uriHostValidationService)
        {
            _listeners = listeners;
            _logger = logger;
        }

        public override async Task Login()
        {
            using var scope = _logger.BeginScope("DeviceLogin");
            var deviceCode = await RequestAuthorizationAsync();

            // The user code and URL are logged at Information level, so they can be used on
            // another device when no browser opens.
            _logger.LogInformation($"User Code : {deviceCode.UserCode}");
            _logger.LogInformation($"Authentication url : {deviceCode.VerificationUriComplete}");
            OpenBrowser(deviceCode.VerificationUriComplete);

            // Does not return until the token endpoint issues tokens or reports an error other
            // than pending or slow_down.
            var response = await RequestTokenAsync(deviceCode);

            _endpointConfiguration.ExpiresIn = response.ExpiresIn;
            _endpointConfiguration.LastUpdated = DateTime.UtcNow;
            _endpointConfiguration.AccessToken = response.AccessToken;
            // The refresh token is kept so that later calls to RefreshToken can renew access
            // without a new device login.
            _endpointConfiguration.RefreshToken = response.RefreshToken;
        }

        protected override async Task RefreshToken()
        {
            // A null refresh token returns without doing anything, leaving the current access
            // token in place. An empty string throws. A whitespace value goes on to the token
            // endpoint.
            switch (_endpointConfiguration.RefreshToken)
            {
                case null:
                    return;
                case "":
                    throw new NotAuthenticatedException("You missed refresh token. Perhaps you need to login or set the token?");
            }

            // Refresh tokens are compared rather than access tokens, because a successful refresh
            // replaces the stored refresh token. For example, two callers both start with R1. The
            // first stores R2, and the second then sees R2 differs from R1 and returns.
            var startingToken = EndpointConfiguration.RefreshToken;
            // Waits up to 120000 ms, two minutes, and throws TimeoutException if another refresh
            // still holds the semaphore.
            if (!await _semaphoreSlim.WaitAsync(120000).ConfigureAwait(false))
            {
                throw new TimeoutException("Timed out waiting for another token refresh to complete.");
            }
            try
            {
                // In the case another thread already refreshed the token, don't do another refresh ... just proceed
                if (EndpointConfiguration.RefreshToken != startingToken)
                {
                    return;
                }

                var discovery = await GetDiscoveryCacheAsync();
                var refreshTokenRequest = new RefreshTokenRequest
                {
                    Address = discovery.TokenEndpoint,
                    ClientId = EndpointConfiguration.ClientId,
                    RefreshToken = _endpointConfiguration.RefreshToken
                };

                //Add refresh token parameters if any
                if (_endpointConfiguration.RefreshTokenParameters != null && _endpointConfiguration.RefreshTokenParameters.Any())
                {
                    foreach (var param in _endpointConfiguration.RefreshTokenParameters)
                    {
                        refreshTokenRequest.Parameters.Add(param);
                    }
                }

                var response = await RequestRefreshTokenAsync(refreshTokenRequest);

                if (response.IsError)
                {
                    // A 401 or 403 answer means the refresh token is no longer accepted, so the
                    // user must log in again. Other errors become an InvalidConfigurationException
                    // carrying the server's error text.
                    if (response.HttpStatusCode == HttpStatusCode.Forbidden || response.HttpStatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new NotAuthenticatedException("Your refresh token was corrupted or expired. Please re-login to your environment.");
                    }

                    throw new InvalidConfigurationException(response.Error);
                }

                // The old access token is read before it is overwritten, so listeners receive both
                // the old and the new value.
                var currentAccessToken = CurrentAccessToken;
                EndpointConfiguration.ExpiresIn = response.ExpiresIn;
                EndpointConfiguration.LastUpdated = DateTime.UtcNow;
                EndpointConfiguration.RefreshToken = response.RefreshToken;
                EndpointConfiguration.AccessToken = response.AccessToken;

                foreach (var listener in _listeners)
                {
                    // Arguments are the starting refresh token, the old access token, the new
                    // access token and the new refresh token. Listeners run while the semaphore is
                    // held and after the configuration is already updated, so an exception from a
                    // listener leaves the new tokens in place.
                    listener.OnTokenChanged(startingToken, currentAccessToken, response.AccessToken, response.RefreshToken);
                }

                _logger.LogDebug("Refreshed access token successfully");
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Validates Host and Authority on every call, then reads the discovery document through
        /// the cache. A discovery error becomes an InvalidConfigurationException. The method is
        /// virtual so a subclass can supply the discovery response.
        /// </summary>
        protected virtual async Task<DiscoveryDocumentResponse> GetDiscoveryCacheAsync()
        {
            UriHostValidationService.Validate(_endpointConfiguration.Host.ToString(), "Host");
            UriHostValidationService.Validate(_endpointConfiguration.Authority.ToString(), "Authority");
            DiscoveryDocumentResponse discoveryResponse = await _cache.GetAsync();

            if (discoveryResponse.IsError)
            {
                throw new InvalidConfigurationException(discoveryResponse.Error);
            }

            return discoveryResponse;
        }

        /// <summary>
        /// Creates a new HttpClient for each refresh. The method is virtual so a subclass can
        /// supply the token response.
        /// </summary>
        protected virtual async Task<TokenResponse> RequestRefreshTokenAsync(RefreshTokenRequest refreshTokenRequest)
        {
            var httpClient = new HttpClient();
            return await httpClient.RequestRefreshTokenAsync(refreshTokenRequest);
        }

        private async Task<DeviceAuthorizationResponse> RequestAuthorizationAsync()
        {
            var discoveryResponse = await GetDiscoveryCacheAsync();

            var client = new HttpClient();
            var deviceAuthorizationRequest = new DeviceAuthorizationRequest
            {
                Address = discoveryResponse.DeviceAuthorizationEndpoint,
                ClientId = _endpointConfiguration.ClientId
            };

            // The audience is sent only when it is non-empty. When it is sent, it replaces the
            // request's whole Parameters dictionary.
            if (!string.IsNullOrEmpty(_endpointConfiguration.Audience))
            {
                deviceAuthorizationRequest.Parameters = new Dictionary<string, string> () { { "audience" , _endpointConfiguration.Audience } };
            }

            var response = await client.RequestDeviceAuthorizationAsync(deviceAuthorizationRequest);

            if (response.IsError)
            {
                Exception exception;
                // The standard OAuth codes invalid_client and unauthorized_client become an
                // InvalidClientException that names the client ID. Any other code becomes an
                // InvalidConfigurationException holding the raw code.
                switch (response.Error)
                {
                    case "invalid_client":
                        exception = new InvalidClientException("ClientId '" + EndpointConfiguration.ClientId + "' is invalid for device authorization.");
                        break;
                    case "unauthorized_client":
                        exception = new InvalidClientException("ClientId '" + EndpointConfiguration.ClientId + "' is unauthorized.");
                        break;
                    default:
                        exception = new InvalidConfigurationException(response.Error);
                        break;
                }

                throw exception;
            }

            return response;
        }

        private async Task<TokenResponse> RequestTokenAsync(DeviceAuthorizationResponse authorizeResponse)
        {
            var discoveryResponse = await GetDiscoveryCacheAsync();

            var client = new HttpClient();
            TokenResponse response;
            while (true)
            {
                response = await client.RequestDeviceTokenAsync(new DeviceTokenRequest
                {
                    Address = discoveryResponse.TokenEndpoint,
                    ClientId = EndpointConfiguration.ClientId,
                    DeviceCode = authorizeResponse.DeviceCode
                });

                if (!response.IsError)
                {
                    break;
                }

                // Pending is detected either in the raw JSON "error" field or in Error, and
                // slow_down is handled the same way. Each case waits Interval seconds before
                // polling again; for example, an Interval of 5 gives 5000 ms. An Interval of 0
                // makes Task.Delay return at once, so polling repeats without a pause.
                if (response.Json.TryGetString("error") == "authorization_pending" || response.Error == "authorization_pending" || response.Error == "slow_down")
                {
                    _logger.LogInformation("Authorization pending. Waiting.");
                    await Task.Delay(authorizeResponse.Interval * 1000);
                }
                else
                {
                    // access_denied becomes a NotAuthenticatedException with the possible causes.
                    // Every other error code ends the loop with an InvalidConfigurationException.
                    if (response.Error == "access_denied")
                    {
                        throw new NotAuthenticatedException(
                            "Access denied. This can happen for several reasons:\r\n* Permission request was denied in a browser,\r\n* You don't have an access to some applications or resources");
                    }

                    throw new InvalidConfigurationException(response.Error);
                }
            }

            return response;
        }

        private void OpenBrowser(string url)
        {
            try
            {
                // Starting a bare URL works only where Process.Start goes through the operating
                // system shell. Where it throws, the catch falls back to a platform-specific
                // opener.
                Process.Start(url);
            }
            catch
            {
                try
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        // Escapes cmd metacharacters with a caret so that, for example, "a=1&b=2"
                        // in a query string reaches start as "a=1^&b=2" and is not split into two
                        // commands. The caret itself is escaped first so the carets added
                        // afterwards are not doubled.
                        url = url.Replace("^", "^^").Replace("&", "^&").Replace("|", "^|").Replace("<", "^<").Replace(">", "^>");
                        Process.Start(new ProcessStartInfo("cmd", $"/c start {url}") { CreateNoWindow = true });
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        Process.Start("xdg-open", url);
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    {
                        Process.Start("open", url);
                    }
                    else
                    {
                        // On an unrecognised platform this rethrows the exception from the first
                        // Process.Start. The catch below turns it into the same warning, so
                        // OpenBrowser never throws and always leaves the URL in the log on
                        // failure.
                        throw;
                    }
                }
                catch (Exception)
                {
                    _logger.LogWarning($"Unable to launch browser to complete login.{Environment.NewLine}If in a CLI-only/headless environment, copy URL and open it on " +
                       $"a different device to complete process{Environment.NewLine}{url}");
                }
            }
        }
    }
}
