/*
 * Checks a completed GraphQL HTTP response for the header through which the management service
 * reports version comparison support. When comparison is enabled and a successful response lacks
 * the header, it throws SmsVersionIncompatibleException. The message names the service as outdated
 * and gives the CLI's assembly version as the target to update to. The setting and version come
 * from the same configuration storage the request guard reads.
 */
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Core.Client.GraphQl.Exceptions;
using Sitecore.DevEx.Core.Client.GraphQl.Interfaces;
using Sitecore.DevEx.Serialization.Logging;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Core.Client.GraphQl.Processors
{
  /// <summary>
  /// Resolves <see cref="Task{HttpResponseMessage}"/> to check valid (enough) response.
  /// </summary>
  public class CliVersionResponseGuardProcessor : IProcessable<Task<HttpResponseMessage>>
  {
    /// <summary>
    /// Placeholders: {0} is the service name, used twice; {1} is the CLI name; {2} is
    /// CliAssemblyVersion.
    /// </summary>
    private const string _errorMessage =
      "The {0} version of the environment this {1} operates with is outdated, please update the {0} to version {2}.";

    private const string _sms = "Sitecore Management Service";
    private const string _cli = "Sitecore CLI";

    private readonly IConfigurationStorage _configurationStorage;
    private readonly ILogger _logger;

    public CliVersionResponseGuardProcessor(IConfigurationStorage configurationStorage, ILogger<CliVersionResponseGuardProcessor> logger)
    {
      _configurationStorage = configurationStorage;
      _logger = logger;
    }
    /// <summary>
    /// Retrieves and checks header of the response for valid one, depending on whether the
    /// CLI version comparing is enabled or not.
    /// </summary>
    public void Process(Task<HttpResponseMessage> args)
    {
      var isVersionComparingEnabled = _configurationStorage.Settings.VersionComparisonEnabled;

      if (_logger.IsEnabled(LogLevel.Trace))
      {
        _logger.LogTrace(SerializationEventIds.SitecoreVersionComparing, $"[Version comparing] Version comparing enabled: {isVersionComparingEnabled}");
      }

      if (isVersionComparingEnabled)
      {
        // Result blocks until the task finishes. If the task faulted, the failure surfaces here
        // wrapped in an AggregateException.
        var response = args.Result;
        // Missing or failed responses pass through unchecked, so HTTP errors are not reported as a
        // version mismatch.
        if (response == null || !response.IsSuccessStatusCode)
        {
          return;
        }

        var containsVersionHeader = response.Headers.Contains("sitecore-graphql-cli-version");

        if (_logger.IsEnabled(LogLevel.Trace))
        {
          _logger.LogTrace(SerializationEventIds.SitecoreVersionComparing, $"[Version comparing] SMS contains version checking functionality: {containsVersionHeader}");
        }

        // Only the header's presence is checked, not its value. Any successful response without it
        // is treated as coming from an outdated service.
        if (!containsVersionHeader)
        {
          var cliAssemblyVersion = _configurationStorage.CliAssemblyVersion;

          if (_logger.IsEnabled(LogLevel.Trace))
          {
            _logger.LogTrace(SerializationEventIds.SitecoreVersionComparing, $"[Version comparing] CLI version: {cliAssemblyVersion}");
          }

          throw new SmsVersionIncompatibleException(string.Format(_errorMessage, _sms, _cli, cliAssemblyVersion));
        }
      }
    }
  }
}
