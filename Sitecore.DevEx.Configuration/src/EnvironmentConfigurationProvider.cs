using System;
using System.Linq;
using System.Threading.Tasks;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Configuration
{
  /// <summary>
  /// Finds an environment of the project that holds the given folder.
  /// </summary>
  public class EnvironmentConfigurationProvider : IEnvironmentConfigurationProvider
  {
    private readonly IRootConfigurationManager _rootConfigurationManager;

    public EnvironmentConfigurationProvider(IRootConfigurationManager rootConfigurationManager)
    {
      _rootConfigurationManager = rootConfigurationManager ?? throw new ArgumentNullException(nameof(rootConfigurationManager));
    }

    /// <summary>
    /// Looks the name up ignoring case, the project's default environment when the name is empty.
    /// An environment with a "ref" is linked to the environment it names. The variables
    /// SITECORE_&lt;NAME&gt;_CLIENT_ID and SITECORE_&lt;NAME&gt;_CLIENT_SECRET, when set, replace the
    /// client id and secret.
    /// </summary>
    public async Task<EnvironmentConfiguration> GetEnvironmentConfigurationAsync(string currentDirectory, string environmentName)
    {
      RootConfiguration rootConfiguration = await _rootConfigurationManager.ResolveRootConfiguration(currentDirectory).ConfigureAwait(false);
      string name = string.IsNullOrWhiteSpace(environmentName) ? rootConfiguration.DefaultEnvironment : environmentName;

      EnvironmentConfiguration environment = Find(rootConfiguration, name)
        ?? throw new InvalidConfigurationException($"Environment '{name}' is not defined. Use the login or connect command to define it.");

      if (environment.HasReferencedEnvironment)
      {
        EnvironmentConfiguration reference = Find(rootConfiguration, environment.ReferenceEnvironment)
          ?? throw new InvalidConfigurationException($"Environment '{name}' references environment '{environment.ReferenceEnvironment}', which is not defined.");
        environment.SetReferenceEnvironmentLink(reference);
      }

      string variablePrefix = $"SITECORE_{environment.Name.ToUpperInvariant()}_";
      string clientId = Environment.GetEnvironmentVariable(variablePrefix + "CLIENT_ID");
      if (!string.IsNullOrEmpty(clientId))
        environment.ClientId = clientId;
      string clientSecret = Environment.GetEnvironmentVariable(variablePrefix + "CLIENT_SECRET");
      if (!string.IsNullOrEmpty(clientSecret))
        environment.ClientSecret = clientSecret;

      return environment;
    }

    private static EnvironmentConfiguration Find(RootConfiguration rootConfiguration, string name)
    {
      return rootConfiguration.Environments
        .FirstOrDefault(pair => string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
        .Value;
    }
  }
}
