/*
 * Holds one environment's host, identity-server and token settings, and builds an authentication
 * provider for it on demand through the injected factory. After SetReferenceEnvironmentLink, most
 * auth and token properties read and write the linked environment instead of local fields, so
 * several environments share one login. Host, Insecure, Name and Variables always stay local.
 * Setters that change how authentication works clear the cached provider, so the next Login or
 * MakeAuthenticatedRequest builds a fresh one. Token setters call the change callback only after
 * Validate has run, so values assigned before validation never trigger it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Sitecore.DevEx.Configuration.Authentication;

namespace Sitecore.DevEx.Configuration.Models
{
  public class EnvironmentConfiguration
  {
    private readonly IAuthenticationProviderFactory _factory;
    /// <summary>
    /// Receives the environment whose token state changed, from the AccessToken, RefreshToken and
    /// RefreshTokenParameters setters; may be null, in which case changes are stored silently.
    /// </summary>
    private readonly Action<EnvironmentConfiguration> _onTokenChangedFunc;

    /// <summary>
    /// When non-null, the delegating properties read and write this environment's values instead of
    /// the local fields; set only through SetReferenceEnvironmentLink.
    /// </summary>
    private EnvironmentConfiguration _referenceEnvironmentLink;

    /// <summary>
    /// Cached provider reused by CreateAuthenticationProvider; null means the next call builds a
    /// new one.
    /// </summary>
    private IAuthenticationProvider _authenticationProvider;
    private Uri _host;
    private Uri _authority;
    private string _clientId;
    private string _clientSecret;
    private string _audience;
    private bool? _useClientCredentials;
    private string _accessToken;
    private string _refreshToken;
    private Dictionary<string, string> _refreshTokenParameters;
    private bool? _insecure;
    /// <summary>
    /// Set at the end of Validate; until then token setters store values without invoking the
    /// callback.
    /// </summary>
    private bool _validated;
    private DateTime? _lastUpdated;
    private int? _expiresIn;
    private IReadOnlyDictionary<string, string> _variables;

    public EnvironmentConfiguration(IAuthenticationProviderFactory factory, Action<EnvironmentConfiguration> onTokenChangedFunc = null)
    {
      _factory = factory;
      _onTokenChangedFunc = onTokenChangedFunc;
    }

    /// <summary>
    /// Not serialized; RootConfiguration.Validate fills it from the environment's dictionary key.
    /// </summary>
    [JsonIgnore]
    public string Name { get; set; }

    /// <summary>
    /// Only checked for being non-blank here; the linked object itself comes from
    /// SetReferenceEnvironmentLink.
    /// </summary>
    [JsonProperty("ref")]
    public string ReferenceEnvironment { get; set; }

    [JsonIgnore]
    public bool HasReferencedEnvironment => !string.IsNullOrWhiteSpace(ReferenceEnvironment);

    public bool AllowWrite { get; set; }

    [Required]
    public Uri Host
    {
      get => _host;
      set
      {
        // Host is never delegated, and changing it discards the cached provider so the next
        // request builds one for the new host.
        _authenticationProvider = null;
        _host = value;
      }
    }

    [Required]
    public Uri Authority
    {
      // The linked environment may itself be linked, so a chain of links resolves to the last
      // environment in it.
      get => _referenceEnvironmentLink != null
        ? _referenceEnvironmentLink.Authority
        : _authority;
      set
      {
        // Forwarding lets the linked environment's own setter store the value and clear its own
        // provider.
        if (_referenceEnvironmentLink != null)
        {
          _referenceEnvironmentLink.Authority = value;
        }
        else
        {
          _authenticationProvider = null;
          _authority = value;
        }
      }
    }

    public bool? UseClientCredentials
    {
      get => _referenceEnvironmentLink != null
        ? _referenceEnvironmentLink.UseClientCredentials
        : _useClientCredentials;
      set
      {
        if (_referenceEnvironmentLink != null)
        {
          _referenceEnvironmentLink.UseClientCredentials = value;
        }
        else
        {
          _authenticationProvider = null;
          _useClientCredentials = value;
        }
      }
    }

    public string AccessToken
    {
      get => _referenceEnvironmentLink != null
        ? _referenceEnvironmentLink.AccessToken
        : _accessToken;
      set
      {
        if (_referenceEnvironmentLink != null)
        {
          _referenceEnvironmentLink.AccessToken = value;
        }
        else
        {
          _accessToken = value;
          // Before Validate runs, for example while values are being loaded, no notification is
          // sent.
          if (_validated)
          {
            _onTokenChangedFunc?.Invoke(this);
          }
        }
      }
    }

    public string RefreshToken
    {
      get => _referenceEnvironmentLink != null
        ? _referenceEnvironmentLink.RefreshToken
        : _refreshToken;
      set
      {
        if (_referenceEnvironmentLink != null)
        {
          _referenceEnvironmentLink.RefreshToken = value;
        }
        else
        {
          _refreshToken = value;
          if (_validated)
          {
            _onTokenChangedFunc?.Invoke(this);
          }
        }
      }
    }

    public Dictionary<string, string> RefreshTokenParameters
    {
      get => _referenceEnvironmentLink != null
        ? _referenceEnvironmentLink.RefreshTokenParameters
        : _refreshTokenParameters;
      set
      {
        if (_referenceEnvironmentLink != null)
        {
          _referenceEnvironmentLink.RefreshTokenParameters = value;
        }
        else
        {
          // Only replacing the whole dictionary notifies; changing entries inside it never reaches
          // this setter.
          _refreshTokenParameters = value;
          if (_validated)
          {
            _onTokenChangedFunc?.Invoke(this);
          }
        }
      }
    }

    /// <summary>
    /// Unlike the token setters, neither ExpiresIn nor LastUpdated clears the provider or fires the
    /// callback.
    /// </summary>
    public int? ExpiresIn
    {
      get => _referenceEnvironmentLink != null
        ? _referenceEnvironmentLink.ExpiresIn
        : _expiresIn;
      set
      {
        if (_referenceEnvironmentLink != null)
        {
          _referenceEnvironmentLink.ExpiresIn = value;
        }
        else
        {
          _expiresIn = value;
        }
      }
    }

    public DateTime? LastUpdated
    {
      get => _referenceEnvironmentLink != null
        ? _referenceEnvironmentLink.LastUpdated
        : _lastUpdated;
      set
      {
        if (_referenceEnvironmentLink != null)
        {
          _referenceEnvironmentLink.LastUpdated = value;
        }
        else
        {
          _lastUpdated = value;
        }
      }
    }

    /// <summary>
    /// The attribute only describes a default; _clientId starts null until something assigns it.
    /// </summary>
    [DefaultValue("SitecoreCLI")]
    public string ClientId
    {
      get => _referenceEnvironmentLink != null
        ? _referenceEnvironmentLink.ClientId
        : _clientId;
      set
      {
        if (_referenceEnvironmentLink != null)
        {
          _referenceEnvironmentLink.ClientId = value;
        }
        else
        {
          _authenticationProvider = null;
          _clientId = value;
        }
      }
    }

    public string ClientSecret
    {
      get => _referenceEnvironmentLink != null
        ? _referenceEnvironmentLink.ClientSecret
        : _clientSecret;
      set
      {
        if (_referenceEnvironmentLink != null)
        {
          _referenceEnvironmentLink.ClientSecret = value;
        }
        else
        {
          _authenticationProvider = null;
          _clientSecret = value;
        }
      }
    }

    public IReadOnlyDictionary<string, string> Variables
    {
      // Created lazily with a case-insensitive comparer; a dictionary assigned through the setter
      // keeps whatever comparer it has.
      get => _variables ?? (_variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));
      set => _variables = value;
    }

    /// <summary>
    /// Like Host, never delegated to the linked environment, and any change clears the cached
    /// provider.
    /// </summary>
    public bool? Insecure
    {
      get => _insecure;
      set
      {
        _authenticationProvider = null;
        _insecure = value;
      }
    }

    public string Audience
    {
      get => _referenceEnvironmentLink != null
        ? _referenceEnvironmentLink.Audience
        : _audience;
      set
      {
        if (_referenceEnvironmentLink != null)
        {
          _referenceEnvironmentLink.Audience = value;
        }

        _authenticationProvider = null;
        _audience = value;
      }
    }

    /// <summary>
    /// Only stores the reference and copies no values; local fields set earlier stay in place but
    /// the delegating getters no longer read them.
    /// </summary>
    public void SetReferenceEnvironmentLink(EnvironmentConfiguration environment)
    {
      _referenceEnvironmentLink = environment;
    }

    /// <summary>
    /// Login and MakeAuthenticatedRequest both resolve the provider first, so its type follows
    /// UseClientCredentials as it stood when the provider was last built.
    /// </summary>
    public async Task Login()
    {
      IAuthenticationProvider authenticationProvider = await CreateAuthenticationProvider().ConfigureAwait(false);
      await authenticationProvider.Login().ConfigureAwait(false);
    }

    public async Task<HttpResponseMessage> MakeAuthenticatedRequest(HttpClient client, Func<HttpClient, Task<HttpResponseMessage>> requestAction)
    {
      IAuthenticationProvider authenticationProvider = await CreateAuthenticationProvider().ConfigureAwait(false);
      return await authenticationProvider.MakeAuthenticatedRequest(client, requestAction).ConfigureAwait(false);
    }

    /// <summary>
    /// Static, so one lock admitting a single caller is shared by every EnvironmentConfiguration in
    /// the process.
    /// </summary>
    private static readonly System.Threading.SemaphoreSlim _semaphoreSlim = new System.Threading.SemaphoreSlim(1, 1);

    private async Task<IAuthenticationProvider> CreateAuthenticationProvider()
    {
      if (_authenticationProvider != null)
      {
        return _authenticationProvider;
      }

      // A null UseClientCredentials counts as false and selects device authorization.
      if (UseClientCredentials.GetValueOrDefault())
      {
        // Waits at most 120000 milliseconds for the lock.
        await _semaphoreSlim.WaitAsync(120000).ConfigureAwait(false);
        try
        {
          // Checked again under the lock because another caller may have built the provider while
          // this one waited.
          if (_authenticationProvider != null)
          {
            return _authenticationProvider;
          }

          _authenticationProvider = _factory.GetAuthenticationProvider(AuthenticationProviderType.ClientCredentials, this);
        }
        finally
        {
          _semaphoreSlim.Release();
        }
      }
      else
      {
        // This branch builds the provider without taking the lock.
        _authenticationProvider = _factory.GetAuthenticationProvider(AuthenticationProviderType.DeviceAuthorization, this);
      }

      return _authenticationProvider;
    }

    public void Validate()
    {
      if (string.IsNullOrWhiteSpace(Name))
      {
        throw new InvalidConfigurationException("Environment with no name.");
      }

      if (Host == null)
      {
        throw new InvalidConfigurationException($"Endpoint {Name} was missing Host (Sitecore hostname)");
      }

      // An environment that names a reference takes Authority and tokens from the linked one, so
      // those checks are skipped.
      if (!HasReferencedEnvironment)
      {
        if (Authority == null)
        {
          throw new InvalidConfigurationException($"Endpoint {Name} was missing Authority (STS/Identity Server/AAD tenant URL)");
        }

        // A refresh token with no access token is dropped; since _validated is still false here,
        // the setter does not fire the callback.
        if (!string.IsNullOrWhiteSpace(RefreshToken) && string.IsNullOrWhiteSpace(AccessToken))
        {
          RefreshToken = null;
        }
      }

      // Set last so the clean-up above does not notify; from here on, token changes do.
      _validated = true;
    }
  }
}
