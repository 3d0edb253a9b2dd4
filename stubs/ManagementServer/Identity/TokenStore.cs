// Stand-in for the content management server (its identity server) used to run the command-line program here.
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace ManagementServer.Identity;

/// <summary>
/// Opaque tokens and device codes issued by the stand-in, kept in memory with their expiry.
/// </summary>
public sealed class TokenStore
{
    private readonly ConcurrentDictionary<string, IssuedToken> _accessTokens = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, IssuedToken> _refreshTokens = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, DeviceCode> _deviceCodes = new(StringComparer.Ordinal);

    public static string NewToken() => Base64Url(RandomNumberGenerator.GetBytes(32));

    public IssuedToken IssueAccessToken(string clientId, string? audience, int lifetimeSeconds)
    {
        var token = new IssuedToken(NewToken(), clientId, audience, DateTimeOffset.UtcNow.AddSeconds(lifetimeSeconds));
        _accessTokens[token.Value] = token;
        return token;
    }

    public IssuedToken IssueRefreshToken(string clientId, string? audience, int lifetimeSeconds)
    {
        var token = new IssuedToken(NewToken(), clientId, audience, DateTimeOffset.UtcNow.AddSeconds(lifetimeSeconds));
        _refreshTokens[token.Value] = token;
        return token;
    }

    /// <summary>The access token if this server issued it and it has not expired.</summary>
    public IssuedToken? FindAccessToken(string value)
    {
        if (!_accessTokens.TryGetValue(value, out var token))
        {
            return null;
        }

        if (token.Expires <= DateTimeOffset.UtcNow)
        {
            _accessTokens.TryRemove(value, out _);
            return null;
        }

        return token;
    }

    /// <summary>
    /// Removes and returns the refresh token (refresh tokens rotate on use); null if unknown,
    /// expired or issued to another client.
    /// </summary>
    public IssuedToken? RedeemRefreshToken(string value, string clientId)
    {
        if (!_refreshTokens.TryGetValue(value, out var token) || token.ClientId != clientId)
        {
            return null;
        }

        if (!_refreshTokens.TryRemove(value, out _))
        {
            return null;
        }

        return token.Expires > DateTimeOffset.UtcNow ? token : null;
    }

    public DeviceCode CreateDeviceCode(string clientId, string? audience, int lifetimeSeconds)
    {
        var code = new DeviceCode(NewToken(), NewUserCode(), clientId, audience, DateTimeOffset.UtcNow.AddSeconds(lifetimeSeconds));
        _deviceCodes[code.Code] = code;
        return code;
    }

    public DeviceCode? FindDeviceCode(string code) => _deviceCodes.TryGetValue(code, out var found) ? found : null;

    public DeviceCode? FindDeviceCodeByUserCode(string userCode) =>
        _deviceCodes.Values.FirstOrDefault(c => string.Equals(c.UserCode, userCode, StringComparison.OrdinalIgnoreCase));

    public void RemoveDeviceCode(string code) => _deviceCodes.TryRemove(code, out _);

    private static string NewUserCode()
    {
        // Letters without vowels or look-alikes, as XXXX-XXXX.
        const string alphabet = "BCDFGHJKLMNPQRSTVWXZ";
        var chars = new char[9];
        for (var i = 0; i < chars.Length; i++)
        {
            chars[i] = i == 4 ? '-' : alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)];
        }

        return new string(chars);
    }

    private static string Base64Url(byte[] bytes) =>
        Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}

public sealed record IssuedToken(string Value, string ClientId, string? Audience, DateTimeOffset Expires);

public sealed class DeviceCode(string code, string userCode, string clientId, string? audience, DateTimeOffset expires)
{
    public string Code { get; } = code;

    public string UserCode { get; } = userCode;

    public string ClientId { get; } = clientId;

    public string? Audience { get; } = audience;

    public DateTimeOffset Expires { get; } = expires;

    /// <summary>Set by the verification page or by the first token poll.</summary>
    public bool Approved { get; set; }
}
