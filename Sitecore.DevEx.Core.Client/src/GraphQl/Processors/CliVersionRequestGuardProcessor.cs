using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Core.Client.GraphQl.Interfaces;
using Sitecore.DevEx.Serialization.Logging;
using System.Net.Http;

namespace Sitecore.DevEx.Core.Client.GraphQl.Processors
{
  /// <summary>
  /// Resolves <see cref="HttpClient"/> to add request header based on CLI version comparing.
  /// </summary>
  public class CliVersionRequestGuardProcessor : IProcessable<HttpClient>
  {
    /// <summary>
    /// Supplies both the version comparison flag and the CLI assembly version that is sent to the
    /// server.
    /// </summary>
    private readonly IConfigurationStorage _configurationStorage;
    private readonly ILogger _logger;

    public CliVersionRequestGuardProcessor(IConfigurationStorage configurationStorage, ILogger<CliVersionRequestGuardProcessor> logger)
    {
      _configurationStorage = configurationStorage;
      _logger = logger;
    }

    /// <summary>
    /// Executes different logic depending on whether the CLI version comparing is enabled or not.
    /// </summary>
    public void Process(HttpClient args)
    {
      // The setting is read on every call rather than cached, so a change applies to the next
      // client processed.
      var isVersionComparingEnabled = _configurationStorage.Settings.VersionComparisonEnabled;

      if (_logger.IsEnabled(LogLevel.Trace))
      {
        _logger.LogTrace(SerializationEventIds.SitecoreVersionComparing, $"[Version comparing] Version comparing is enabled: {isVersionComparingEnabled}");
      }


      // The flag header is always sent, as bool.ToString gives "True" or "False", so the server
      // can tell when comparison is disabled. The Contains check stops a second Process call on
      // the same client from appending a duplicate value.
      if (!args.DefaultRequestHeaders.Contains("sitecore-graphql-version-comparing-enabled"))
      {
        args.DefaultRequestHeaders.Add("sitecore-graphql-version-comparing-enabled", isVersionComparingEnabled.ToString());
      }

      // The CLI version header is added only when comparison is on. When it is off, the server
      // receives only the flag header.
      if (isVersionComparingEnabled)
      {
        var cliAssemblyVersion = _configurationStorage.CliAssemblyVersion;

        if (_logger.IsEnabled(LogLevel.Trace))
        {
          _logger.LogTrace(SerializationEventIds.SitecoreVersionComparing, $"[Version comparing] Added CLI version: sitecore-graphql-cli-version {cliAssemblyVersion}");
        }

        // As with the flag header, this guard keeps repeated processing of one client from adding
        // the version twice.
        if (!args.DefaultRequestHeaders.Contains("sitecore-graphql-cli-version"))
        {
          args.DefaultRequestHeaders.Add("sitecore-graphql-cli-version", $"{cliAssemblyVersion}");
        }
      }
    }
  }
}
