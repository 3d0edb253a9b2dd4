/*
 * Logs a named environment in and saves the result to the endpoints configuration. Execute
 * validates the options, reads all environments and creates the named one if it is missing. It
 * then either logs in directly or, when a reference is given or already stored, updates the named
 * environment and logs in with the referenced environment's settings. LoginAsync merges the
 * options into the configuration, validates it, skips the login while a cached token is still
 * valid, and otherwise uses client credentials or device flow. Afterwards the environments are
 * saved, optionally made the default, and a telemetry event is tracked if enabled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Authentication;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Telemetry.Client.Abstractions;

namespace Sitecore.DevEx.Client.Tasks
{
    public class LoginTask
    {
        private readonly IRootConfigurationManager _rootConfigurationManager;
        private readonly IAuthenticationProviderFactory _factory;
        private readonly ILogger<LoginTask> _logger;
        private readonly ITelemetryClient _telemetryClient;

        public LoginTask(
            ILoggerFactory loggerFactory,
            IRootConfigurationManager rootConfigurationManager,
            IAuthenticationProviderFactory factory,
            ITelemetryClient telemetryClient)
        {
            _rootConfigurationManager = rootConfigurationManager ?? throw new ArgumentNullException(nameof(rootConfigurationManager));
            _factory = factory;
            _logger = loggerFactory.CreateLogger<LoginTask>();
            _telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
        }

        public async Task Execute(LoginTaskOptions options)
        {
            // Validate defaults EnvironmentName to "default" and rejects a client secret given
            // with ClientCredentials false, so both rules hold for the rest of the method.
            options.Validate();
            _logger.LogTrace($"Logging in to environment {options.EnvironmentName}...");

            IDictionary<string, EnvironmentConfiguration> environments = await _rootConfigurationManager.ReadEndpointsConfiguration(options.Config);

            // A missing environment is created with the authentication factory and added to the
            // same dictionary, so the save below writes it out.
            if (!environments.TryGetValue(options.EnvironmentName, out EnvironmentConfiguration environmentConfiguration))
            {
                _logger.LogTrace($"Environment configuration {options.EnvironmentName} did not exist. Creating new environment configuration.");
                environmentConfiguration = new EnvironmentConfiguration(_factory)
                {
                    Name = options.EnvironmentName
                };
                environments.Add(options.EnvironmentName, environmentConfiguration);
            }

            bool isRefOption = !string.IsNullOrWhiteSpace(options.Ref);

            // An environment saved with a reference keeps using it on later logins even when Ref
            // is not passed. A non-blank Ref takes precedence over the stored reference.
            if (isRefOption || environmentConfiguration.HasReferencedEnvironment)
            {
                await LoginByReferenceAsync(options, isRefOption, environmentConfiguration, environments);
            }
            else
            {
                await LoginAsync(options, environmentConfiguration);
            }

            // The save runs whether the login happened or was skipped for a valid cached token, so
            // option values merged into the configuration are persisted either way.
            await _rootConfigurationManager.SaveEndpointConfiguration(environments, options.Config).ConfigureAwait(false);

            _logger.LogConsoleInformation("Login information has been saved.");

            var rootConfiguration = await _rootConfigurationManager.ResolveRootConfiguration(options.Config);

            // The root configuration is rewritten only with AsDefault, taking the full
            // environments dictionary and this environment as the default.
            if (options.AsDefault)
            {
                rootConfiguration.Environments = environments;
                rootConfiguration.DefaultEnvironment = options.EnvironmentName;
                await _rootConfigurationManager.SaveRootConfiguration(rootConfiguration).ConfigureAwait(false);
            }

            if (rootConfiguration.Settings.TelemetryEnabled)
            {
                // ClientCredentials true gives "Non-interactive"; null or false gives
                // "Interactive", even when the stored environment uses client credentials.
                await _telemetryClient.Track("Login", new Dictionary<string, object>
                {
                    {"LoginType", (options.ClientCredentials.HasValue && options.ClientCredentials == true) ? "Non-interactive" : "Interactive"}
                });
            }
        }

        /// <summary>
        /// Takes the reference name from Ref, or else from the stored ReferenceEnvironment. It
        /// rejects a self-reference or an unknown name, then sets host, write flag and reference on
        /// the named environment. Authentication itself runs on the referenced environment's
        /// configuration, so tokens and credentials are stored there.
        /// </summary>
        private async Task LoginByReferenceAsync(LoginTaskOptions options,
            bool isRefOption,
            EnvironmentConfiguration environmentConfiguration,
            IDictionary<string, EnvironmentConfiguration> environments)
        {
            string refEnvironmentName = isRefOption ? options.Ref : environmentConfiguration.ReferenceEnvironment;

            // The == comparison is ordinal and case-sensitive, so "Dev" referencing "dev" passes
            // this check.
            if (refEnvironmentName == options.EnvironmentName)
            {
                throw new InvalidConfigurationException($"Reference Environment name {refEnvironmentName} must be not the same as environment name {refEnvironmentName}");
            }

            if (environments.TryGetValue(refEnvironmentName, out var refEnvironmentConfig))
            {
                // Options override stored values only when given; for example, a null Cm keeps the
                // stored Host.
                environmentConfiguration.Host = options.Cm ?? environmentConfiguration.Host;
                environmentConfiguration.AllowWrite = options.AllowWrite ?? environmentConfiguration.AllowWrite;
                environmentConfiguration.ReferenceEnvironment = refEnvironmentName;
                // This checks the named environment's host; the referenced environment's Authority
                // and Host are checked later by ValidateEnvironmentConfiguration.
                if (environmentConfiguration.Host == null)
                {
                    throw new InvalidConfigurationException("The host parameter was missing.");
                }
            }
            else
            {
                throw new InvalidConfigurationException($"Reference Environment {refEnvironmentName} does not exist, check the name or proceed without ref param ");
            }

            // LoginAsync merges the options into refEnvironmentConfig as well. When the reference
            // came from the stored setting, options.Ref is empty, so the device-flow reset in
            // OverrideEnvironmentConfiguration can apply to the referenced environment.
            await LoginAsync(options, refEnvironmentConfig);
        }

        private async Task LoginAsync(LoginTaskOptions options, EnvironmentConfiguration environmentConfiguration)
        {
            // Merging comes first, so validation, the token check and the flow choice all see the
            // values supplied on this run.
            OverrideEnvironmentConfiguration(environmentConfiguration, options);

            ValidateEnvironmentConfiguration(environmentConfiguration);

            if (await ShouldSkipLogin(options, environmentConfiguration))
            {
                _logger.LogConsoleInformation("Skipping login. Access token is valid since last update.");
                return;
            }

            // A null UseClientCredentials counts as false and selects device flow.
            if (environmentConfiguration.UseClientCredentials.GetValueOrDefault())
            {
                await LoginWithCredential(environmentConfiguration);
            }
            else
            {
                await LoginWithDeviceFlow(environmentConfiguration);
            }
        }

        /// <summary>
        /// Returns true only when all of these hold: token caching is not disabled (a failure to
        /// resolve the root configuration counts as enabled), no ClientId, ClientSecret, Audience
        /// or Authority option was given, and now is earlier than LastUpdated plus ExpiresIn
        /// seconds. Example: LastUpdated 10:00:00 UTC and ExpiresIn 3600 give expiresOn 11:00:00,
        /// so a run at 10:59 skips the login and a run at exactly 11:00 logs in.
        /// </summary>
        private async Task<bool> ShouldSkipLogin(LoginTaskOptions options, EnvironmentConfiguration environmentConfiguration)
        {
            try
            {
                if ((await _rootConfigurationManager.ResolveRootConfiguration(options.Config)).Settings.CacheAuthenticationToken == false)
                {
                    _logger.LogTrace($"Authentication token caching is disabled. To enable authentication token caching set \"cacheAuthenticationToken\" setting value to true.");
                    return false;
                }
            }
            catch
            {
                _logger.LogTrace("Failed to resolve root configuration. Using the defaul value for the \"cacheAuthenticationToken\" setting(true).");
            }

            _logger.LogTrace($"Authentication token caching is enabled. To disable authentication token caching set \"cacheAuthenticationToken\" setting value to false.");

            // New credential or authority options force a fresh login even if the cached token has
            // not expired; a changed Cm alone does not.
            if (options.ClientId != null
                    || options.ClientSecret != null
                    || options.Audience != null
                    || options.Authority != null)
            {
                return false;
            }

            if (!environmentConfiguration.LastUpdated.HasValue || !environmentConfiguration.ExpiresIn.HasValue)
            {
                return false;
            }

            DateTime expiresOn = environmentConfiguration.LastUpdated.Value.AddSeconds(environmentConfiguration.ExpiresIn.Value);
            var utcNow = DateTime.UtcNow;

            if (utcNow < expiresOn)
            {
                _logger.LogTrace($"Skipping login. Current datetime {utcNow} is less than expiration datetime {expiresOn}");
                return true;
            }

            return false;
        }

        private static void OverrideEnvironmentConfiguration(EnvironmentConfiguration environmentConfiguration, LoginTaskOptions options)
        {
            var isEmptyAuthorityConfig = environmentConfiguration.Authority == null;
            // Changed means a non-null option Authority that differs from the stored one; a
            // missing stored Authority is tracked separately as empty.
            var isAuthorityChanged = options.Authority != null && options.Authority != environmentConfiguration.Authority;

            environmentConfiguration.Authority = options.Authority ?? environmentConfiguration.Authority;
            environmentConfiguration.Host = options.Cm ?? environmentConfiguration.Host;
            environmentConfiguration.AllowWrite = options.AllowWrite ?? environmentConfiguration.AllowWrite;

            // Audience is replaced, possibly with null, when the stored authority was empty or
            // changes. Otherwise only a non-blank option Audience that differs replaces it.
            // Example: passing the stored Authority again with no Audience option keeps the stored
            // Audience.
            if (isEmptyAuthorityConfig || isAuthorityChanged || (!string.IsNullOrWhiteSpace(options.Audience) && environmentConfiguration.Audience != options.Audience))
            {
                environmentConfiguration.Audience = options.Audience;
            }

            // Client credentials apply when ClientCredentials is true, or when it is unset and the
            // environment already uses them, and a secret exists in the options or the stored
            // configuration. Example: ClientCredentials unset, stored UseClientCredentials true
            // and a stored secret with no option secret keep the stored secret.
            if ((options.ClientCredentials ?? environmentConfiguration.UseClientCredentials.GetValueOrDefault())
                && (!string.IsNullOrWhiteSpace(options.ClientSecret) || !string.IsNullOrWhiteSpace(environmentConfiguration.ClientSecret)))
            {
                if (!string.IsNullOrWhiteSpace(options.ClientSecret))
                {
                    environmentConfiguration.ClientSecret = options.ClientSecret;
                }
                // Insecure is overwritten from options on every client-credentials run, so
                // omitting it sets it back to false.
                environmentConfiguration.Insecure = options.Insecure;
                environmentConfiguration.UseClientCredentials = true;
            }
            else
            {
                // Without Ref, the environment is reset to device flow: the stored secret is
                // dropped and ClientId becomes "Device" only if it had no value.
                if (string.IsNullOrWhiteSpace(options.Ref))
                {
                    //this settings can be readonly in reference Environment configuration
                    environmentConfiguration.UseClientCredentials = null;
                    environmentConfiguration.ClientSecret = null;
                    environmentConfiguration.ClientId ??= "Device";
                }
            }

            // This is applied last, so an explicit ClientId also overrides the "Device" value set
            // above.
            if (!string.IsNullOrWhiteSpace(options.ClientId))
            {
                environmentConfiguration.ClientId = options.ClientId;
            }
        }

        private static void ValidateEnvironmentConfiguration(EnvironmentConfiguration environmentConfiguration)
        {
            if (environmentConfiguration.Authority == null)
            {
                throw new InvalidConfigurationException("The authority parameter was missing.");
            }

            if (environmentConfiguration.Host == null)
            {
                throw new InvalidConfigurationException("The host parameter was missing.");
            }
        }

        /// <summary>
        /// Missing credentials only produce warnings and return without logging in. The variable
        /// names use the upper-cased environment name; for example, "dev" gives
        /// SITECORE_DEV_CLIENT_ID.
        /// </summary>
        private async Task LoginWithCredential(EnvironmentConfiguration environmentConfiguration)
        {
            if (string.IsNullOrWhiteSpace(environmentConfiguration.ClientId))
            {
                _logger.LogConsole(LogLevel.Warning, $"Client credentials authentication configured without a client ID. Ensure to set the SITECORE_{environmentConfiguration.Name.ToUpperInvariant()}_CLIENT_ID environment variable before using this environment.");
            }
            if (string.IsNullOrWhiteSpace(environmentConfiguration.ClientSecret))
            {
                _logger.LogConsole(LogLevel.Warning, $"Client credentials authentication configured without a client secret. Ensure to set the SITECORE_{environmentConfiguration.Name.ToUpperInvariant()}_CLIENT_SECRET environment variable before using this environment.");
            }
            if (string.IsNullOrWhiteSpace(environmentConfiguration.ClientId) || string.IsNullOrWhiteSpace(environmentConfiguration.ClientSecret))
            {
                return;
            }
            _logger.LogConsole(LogLevel.Trace, "Requesting authentication key from authority.", ConsoleColor.Yellow);
            await environmentConfiguration.Login();
            _logger.LogConsole(LogLevel.Trace, "Authentication key successfully received from authority.", ConsoleColor.Green);
        }

        private async Task LoginWithDeviceFlow(EnvironmentConfiguration environmentConfiguration)
        {
            _logger.LogConsoleInformation("Logging in to Sitecore. You should see a browser window open shortly.", ConsoleColor.Yellow);
            await environmentConfiguration.Login();
            _logger.LogConsoleInformation("Your login is complete. You can close the browser tab now.", ConsoleColor.Green);
        }
    }
}
