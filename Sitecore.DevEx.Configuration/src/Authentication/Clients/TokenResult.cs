using System;
using IdentityModel.Client;

namespace Sitecore.DevEx.Configuration.Authentication.Clients
{
  /// <summary>
  /// A library-neutral copy of a token response: the token and its lifetime, or the error.
  /// </summary>
  public class TokenResult
  {
    public TokenResult()
    {
    }

    public TokenResult(TokenResponse tokenResponse)
    {
      IsError = tokenResponse.IsError;
      Exception = tokenResponse.Exception;
      Error = tokenResponse.Error;
      ExpiresIn = tokenResponse.ExpiresIn;
      AccessToken = tokenResponse.AccessToken;
    }

    public bool IsError { get; set; }

    public Exception Exception { get; set; }

    public string Error { get; set; }

    /// <summary>
    /// Lifetime of the access token in seconds.
    /// </summary>
    public int ExpiresIn { get; set; }

    public string AccessToken { get; set; }
  }
}
