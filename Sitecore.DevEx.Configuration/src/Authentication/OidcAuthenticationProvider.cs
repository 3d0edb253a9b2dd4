/*
 * Wraps a caller's HTTP request with a bearer token and retries once after a token refresh when
 * the server rejects it. Subclasses supply Login, CurrentAccessToken and RefreshToken.
 * MakeAuthenticatedRequest sends each attempt through MakeAuthenticatedRequestInternal, which
 * reads CurrentAccessToken again every time. For the retry to send a new token, RefreshToken must
 * change what CurrentAccessToken returns.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using IdentityModel.Client;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration.Services;

namespace Sitecore.DevEx.Configuration.Authentication
{
    public abstract class OidcAuthenticationProvider : IAuthenticationProvider
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Subclasses call this to check the Host and Authority values before discovery.
        /// </summary>
        protected Sitecore.DevEx.Configuration.Services.IUriHostValidationService UriHostValidationService { get; }

        protected OidcAuthenticationProvider(ILogger logger, IUriHostValidationService uriHostValidationService)
        {
            _logger = logger;
            UriHostValidationService = uriHostValidationService;
        }

        public abstract Task Login();

        /// <summary>
        /// This is read on every attempt, not cached, so it must give the latest refreshed value.
        /// </summary>
        protected abstract string CurrentAccessToken { get; }

        /// <summary>
        /// Runs at most once per MakeAuthenticatedRequest call, between the first attempt and the
        /// retry.
        /// </summary>
        protected abstract Task RefreshToken();

        public virtual async Task<HttpResponseMessage> MakeAuthenticatedRequest(
            HttpClient client,
            Func<HttpClient, Task<HttpResponseMessage>> requestAction)
        {
            var result = await MakeAuthenticatedRequestInternal(client, requestAction).ConfigureAwait(false);
            // A null response from the request delegate is passed back unchanged, with no retry.
            if (result == null)
            {
                return null;
            }

            // 302 is treated like 401/403, because an expired session may redirect to a login
            // page.
            if (result.StatusCode != HttpStatusCode.Forbidden
                && result.StatusCode != HttpStatusCode.Unauthorized
                && result.StatusCode != HttpStatusCode.Found)
            {
                // Any other status, such as 200, 404 or 500, is returned after a single attempt
                // with no refresh.
                return result;
            }

            _logger.LogTrace($"Received {result.StatusCode} response from API. Attempting to refresh token and retry request...");
            // Retries exactly once after a refresh. A second 401/403 throws; a second 302 is
            // returned as is.
            await RefreshToken().ConfigureAwait(false);
            result = await MakeAuthenticatedRequestInternal(client, requestAction).ConfigureAwait(false);

            if (result == null)
            {
                return null;
            }

            // The server's WWW-Authenticate challenge is added to the error text when one is
            // present.
            var details = result.Headers.WwwAuthenticate.ToString();
            // The header collection gives an empty string when the server sends no challenge, so
            // the Details suffix is then left off; a challenge such as Bearer
            // error="invalid_token" becomes a new line starting with Details.
            if (details.Length > 0)
            {
                details = Environment.NewLine + "Details: " + details;
            }


            // A retry that succeeds falls through this switch and is returned.
            switch (result.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    throw new NotAuthenticatedException(@"You are not authenticated. This can happen for several reasons:
                               * You may need to be assigned additional permissions to have rights to perform this action
                               * Your existing access token has expired and cannot be refreshed (to fix, login again)
                               * The Sitecore server does not trust tokens from the authority" + details);
                case HttpStatusCode.Forbidden:
                    throw new NotAuthenticatedException(@"You are not authorized to perform the task you are attempting.
                               You may need to be assigned additional permissions." + details);
            }

            return result;
        }

        private async Task<HttpResponseMessage> MakeAuthenticatedRequestInternal(
            HttpClient client,
            Func<HttpClient, Task<HttpResponseMessage>> requestAction)
        {
            // A blank token throws before the delegate runs, so no request is sent without a
            // token. This also covers a refresh that leaves the token blank: the retry throws
            // here.
            if (string.IsNullOrWhiteSpace(CurrentAccessToken))
            {
                throw new NotAuthenticatedException("You are not authenticated (missing access token). Perhaps you need to login or set the token?");
            }

            // The bearer header is set on the shared client each time, so the retry picks up the
            // refreshed token.
            client.SetBearerToken(CurrentAccessToken);
            return await requestAction.Invoke(client).ConfigureAwait(false);
        }
    }
}
