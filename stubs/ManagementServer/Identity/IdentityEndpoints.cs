// Stand-in for the content management server (its identity server) used to run the command-line program here.
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Options;

namespace ManagementServer.Identity;

/// <summary>
/// OIDC discovery, JWKS, device authorization and the token endpoint (device code, refresh token
/// and client credentials grants). Every URL in the discovery document is built from the request's
/// own scheme, host and path base, so it lies under whatever authority the client was given.
/// </summary>
public static class IdentityEndpoints
{
    public const string DiscoveryPath = "/.well-known/openid-configuration";
    public const string JwksPath = "/.well-known/openid-configuration/jwks";
    public const string DeviceAuthorizationPath = "/connect/deviceauthorization";
    public const string TokenPath = "/connect/token";
    public const string VerificationPath = "/device";

    public const string DeviceCodeGrant = "urn:ietf:params:oauth:grant-type:device_code";
    public const string RefreshTokenGrant = "refresh_token";
    public const string ClientCredentialsGrant = "client_credentials";

    public static void MapIdentityEndpoints(this WebApplication app)
    {
        app.MapGet(DiscoveryPath, Discovery);
        // The key set is always empty, whereas a real identity server lists its signing keys here.
        // Tokens from this stub are random opaque strings kept in TokenStore, so a client has no
        // signature to check against these keys.
        app.MapGet(JwksPath, () => Results.Json(new { keys = Array.Empty<object>() }));
        app.MapPost(DeviceAuthorizationPath, DeviceAuthorization);
        app.MapPost(TokenPath, Token);
        app.MapGet(VerificationPath, Verify);
    }

    /// <summary>The authority this request was addressed to, e.g. http://127.0.0.1:5000.</summary>
    public static string Authority(HttpRequest request) =>
        $"{request.Scheme}://{request.Host.Value}{request.PathBase.Value}".TrimEnd('/');

    private static IResult Discovery(HttpRequest request)
    {
        var authority = Authority(request);
        return Results.Json(new Dictionary<string, object>
        {
            ["issuer"] = authority,
            ["jwks_uri"] = authority + JwksPath,
            ["token_endpoint"] = authority + TokenPath,
            ["device_authorization_endpoint"] = authority + DeviceAuthorizationPath,
            ["grant_types_supported"] = new[] { DeviceCodeGrant, RefreshTokenGrant, ClientCredentialsGrant },
            ["response_types_supported"] = Array.Empty<string>(),
            ["subject_types_supported"] = new[] { "public" },
            ["token_endpoint_auth_methods_supported"] = new[] { "client_secret_post", "client_secret_basic" },
        });
    }

    private static async Task<IResult> DeviceAuthorization(HttpRequest request, TokenStore store, IOptions<ServerSettings> options)
    {
        var settings = options.Value.Identity;
        var form = await ReadFormAsync(request);
        var (client, error) = AuthenticateClient(request, form, settings);
        if (error != null)
        {
            return error;
        }

        if (!IsGrantAllowed(client!, DeviceCodeGrant))
        {
            return Error("unauthorized_client", $"Client '{client!.ClientId}' may not use the device flow.");
        }

        var code = store.CreateDeviceCode(client!.ClientId, Value(form, "audience"), settings.DeviceCodeLifetime);
        var verificationUri = Authority(request) + VerificationPath;
        return Results.Json(new Dictionary<string, object>
        {
            ["device_code"] = code.Code,
            ["user_code"] = code.UserCode,
            ["verification_uri"] = verificationUri,
            ["verification_uri_complete"] = verificationUri + "?user_code=" + Uri.EscapeDataString(code.UserCode),
            ["expires_in"] = settings.DeviceCodeLifetime,
            ["interval"] = settings.DevicePollInterval,
        });
    }

    private static async Task<IResult> Token(HttpRequest request, HttpResponse response, TokenStore store, IOptions<ServerSettings> options, ILoggerFactory loggers)
    {
        var settings = options.Value.Identity;
        var logger = loggers.CreateLogger("ManagementServer.Identity");
        response.Headers.CacheControl = "no-store";
        var form = await ReadFormAsync(request);
        var grantType = Value(form, "grant_type");
        if (string.IsNullOrEmpty(grantType))
        {
            return Error("invalid_request", "grant_type is missing.");
        }

        var (client, error) = AuthenticateClient(request, form, settings);
        if (error != null)
        {
            return error;
        }

        if (grantType is not (DeviceCodeGrant or RefreshTokenGrant or ClientCredentialsGrant))
        {
            return Error("unsupported_grant_type", $"Grant type '{grantType}' is not supported.");
        }

        if (!IsGrantAllowed(client!, grantType))
        {
            return Error("unauthorized_client", $"Client '{client!.ClientId}' may not use grant type '{grantType}'.");
        }

        switch (grantType)
        {
            case DeviceCodeGrant:
            {
                var deviceCode = Value(form, "device_code");
                if (string.IsNullOrEmpty(deviceCode))
                {
                    return Error("invalid_request", "device_code is missing.");
                }

                var code = store.FindDeviceCode(deviceCode);
                if (code == null || code.ClientId != client!.ClientId)
                {
                    return Error("invalid_grant", "Unknown device code.");
                }

                if (code.Expires <= DateTimeOffset.UtcNow)
                {
                    store.RemoveDeviceCode(code.Code);
                    return Error("expired_token", "The device code has expired.");
                }

                if (!code.Approved)
                {
                    // Nobody can sign in here, so the code is approved now and the next poll succeeds.
                    code.Approved = true;
                    logger.LogInformation("Device code for user code {userCode} approved", code.UserCode);
                    // A real server keeps answering authorization_pending until the user has
                    // signed in. Here an unattended client gets through after one pending reply.
                    return Error("authorization_pending", "The user has not yet completed the sign-in.");
                }

                store.RemoveDeviceCode(code.Code);
                return Tokens(store, settings, client!.ClientId, code.Audience, withRefreshToken: true);
            }

            case RefreshTokenGrant:
            {
                var refreshToken = Value(form, "refresh_token");
                if (string.IsNullOrEmpty(refreshToken))
                {
                    return Error("invalid_request", "refresh_token is missing.");
                }

                var redeemed = store.RedeemRefreshToken(refreshToken, client!.ClientId);
                if (redeemed == null)
                {
                    return Error("invalid_grant", "Unknown or expired refresh token.");
                }

                return Tokens(store, settings, client.ClientId, redeemed.Audience, withRefreshToken: true);
            }

            default:
                if (string.IsNullOrEmpty(client!.ClientSecret))
                {
                    return Error("unauthorized_client", "A public client may not use client credentials.");
                }

                return Tokens(store, settings, client.ClientId, Value(form, "audience"), withRefreshToken: false);
        }
    }

    /// <summary>The verification page the device login opens; visiting it approves the code.</summary>
    private static IResult Verify(HttpRequest request, TokenStore store)
    {
        var userCode = request.Query["user_code"].ToString();
        var code = string.IsNullOrEmpty(userCode) ? null : store.FindDeviceCodeByUserCode(userCode);
        if (code == null || code.Expires <= DateTimeOffset.UtcNow)
        {
            return Results.Text("Unknown or expired user code.\n", "text/plain", statusCode: StatusCodes.Status404NotFound);
        }

        // Opening the page approves the code at once, with no sign-in or consent. In a real device
        // flow the user must sign in on this page before the polling client can get tokens.
        code.Approved = true;
        return Results.Text($"Device login {code.UserCode} for client {code.ClientId} approved. You can close this page.\n", "text/plain");
    }

    private static IResult Tokens(TokenStore store, IdentitySettings settings, string clientId, string? audience, bool withRefreshToken)
    {
        var access = store.IssueAccessToken(clientId, audience, settings.AccessTokenLifetime);
        var body = new Dictionary<string, object>
        {
            ["access_token"] = access.Value,
            ["token_type"] = "Bearer",
            ["expires_in"] = settings.AccessTokenLifetime,
        };
        if (withRefreshToken)
        {
            body["refresh_token"] = store.IssueRefreshToken(clientId, audience, settings.RefreshTokenLifetime).Value;
        }

        return Results.Json(body);
    }

    /// <summary>
    /// Finds the client from HTTP Basic (form-encoded id and secret, as RFC 6749 2.3.1 says) or from
    /// client_id/client_secret in the form body, and checks its secret if it has one.
    /// </summary>
    private static (ClientSettings? Client, IResult? Error) AuthenticateClient(HttpRequest request, IFormCollection form, IdentitySettings settings)
    {
        string? clientId = Value(form, "client_id");
        string? clientSecret = Value(form, "client_secret");

        if (AuthenticationHeaderValue.TryParse(request.Headers.Authorization, out var header)
            && string.Equals(header.Scheme, "Basic", StringComparison.OrdinalIgnoreCase)
            && header.Parameter != null)
        {
            string decoded;
            try
            {
                decoded = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter));
            }
            catch (FormatException)
            {
                return (null, Error("invalid_client", "Malformed Basic credentials."));
            }

            var colon = decoded.IndexOf(':');
            if (colon < 0)
            {
                return (null, Error("invalid_client", "Malformed Basic credentials."));
            }

            clientId = FormDecode(decoded[..colon]);
            clientSecret = FormDecode(decoded[(colon + 1)..]);
        }

        if (string.IsNullOrEmpty(clientId))
        {
            return (null, Error("invalid_client", "client_id is missing."));
        }

        var client = settings.Clients.FirstOrDefault(c => c.ClientId == clientId);
        if (client == null)
        {
            return (null, Error("invalid_client", $"Unknown client '{clientId}'."));
        }

        if (!string.IsNullOrEmpty(client.ClientSecret) && !SecretsEqual(client.ClientSecret, clientSecret ?? ""))
        {
            return (null, Error("invalid_client", "Invalid client secret."));
        }

        return (client, null);
    }

    private static bool IsGrantAllowed(ClientSettings client, string grantType) =>
        client.AllowedGrantTypes.Count == 0 || client.AllowedGrantTypes.Contains(grantType);

    private static bool SecretsEqual(string expected, string actual) =>
        CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(expected), Encoding.UTF8.GetBytes(actual));

    private static string FormDecode(string value) => Uri.UnescapeDataString(value.Replace('+', ' '));

    private static async Task<IFormCollection> ReadFormAsync(HttpRequest request) =>
        request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;

    private static string? Value(IFormCollection form, string key)
    {
        var value = form[key].ToString();
        return string.IsNullOrEmpty(value) ? null : value;
    }

    private static IResult Error(string error, string description) =>
        Results.Json(new { error, error_description = description }, statusCode: StatusCodes.Status400BadRequest);
}
