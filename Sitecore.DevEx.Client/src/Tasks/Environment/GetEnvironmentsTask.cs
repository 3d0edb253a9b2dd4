/*
 * Lists the configured environments as a tab-separated table, marking the default one. Execute
 * resolves the root configuration, then logs either the table or a hint to log in when there are
 * no environments. It then tracks telemetry if that is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Telemetry.Client.Abstractions;

namespace Sitecore.DevEx.Client.Tasks.Environment
{
  public class GetEnvironmentsTask
  {
    private readonly IRootConfigurationManager _rootConfigurationManager;
    private readonly ITelemetryClient _telemetryClient;
    private readonly ILogger _logger;

    public GetEnvironmentsTask(
        IRootConfigurationManager rootConfigurationManager,
        ITelemetryClient telemetryClient,
        ILoggerFactory loggerFactory)
    {
      _rootConfigurationManager = rootConfigurationManager;
      _telemetryClient = telemetryClient;
      _logger = loggerFactory.CreateLogger<GetEnvironmentsTask>();
    }

    public async Task Execute(GetEnvironmentsTaskOptions options)
    {
      options.Validate();

      RootConfiguration rootConfiguration = await _rootConfigurationManager.ResolveRootConfiguration(options.Config);

      // The empty case is checked first, so a header row is never printed alone.
      var statusOutput = rootConfiguration.Environments.Any() ? GetEnvironmentsTableOutput(rootConfiguration) : "Currently, there are no environments in user configuration, use the login command to define the environment first.";
      _logger.LogConsoleInformation(statusOutput);

      if (rootConfiguration.Settings.TelemetryEnabled)
      {
        await _telemetryClient.Track("GetEnvironments", (Dictionary<string, object>)null);
      }
    }

    private static string GetEnvironmentsTableOutput(RootConfiguration rootConfiguration)
    {
      var headerFields = new[] { "CURRENT", "NAME" };

      var tableBuilder = new StringBuilder();

      _ = tableBuilder.AppendLine(string.Join("\t", headerFields));

      foreach (var environment in rootConfiguration.Environments)
      {
        // Matching ignores case, so a default of "Dev" marks an environment named "dev"; the name
        // comes from the entry's value, not its dictionary key.
        var isCurrentEnvironment = string.Equals(rootConfiguration.DefaultEnvironment, environment.Value.Name, StringComparison.OrdinalIgnoreCase) ? "*" : string.Empty;
        // Non-default rows start with an empty field, so each line still begins with a tab and
        // names stay under the NAME header.
        var line = $"{isCurrentEnvironment}\t{environment.Value.Name}";
        _ = tableBuilder.AppendLine(line);
      }

      return tableBuilder.ToString();
    }
  }
}
