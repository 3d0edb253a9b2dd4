/*
 * Prints a two-column report about one environment: its name and CM host from local configuration,
 * then the instance and management-service versions from the server. Execute resolves the root
 * configuration and the named environment, then fetches system info. It adds the environment lines
 * before the system lines to an InfoReport and logs the built text. When the server lacks the
 * required scope, the exception is logged as an error, and no report or telemetry is produced.
 */
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Client.Models;
using Sitecore.DevEx.Client.Services;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Core.Client.GraphQl.Exceptions;
using Sitecore.DevEx.Telemetry.Client.Abstractions;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Client.Tasks.Environment
{
  public class EnvironmentInfoTask
  {
    private readonly IRootConfigurationManager _rootConfigurationManager;
    private readonly IEnvironmentConfigurationProvider _environmentConfigurationProvider;
    private readonly ISystemInfoService _systemInfoService;
    private readonly ILogger _logger;
    private readonly ITelemetryClient _telemetryClient;

    public EnvironmentInfoTask(
      IRootConfigurationManager rootConfigurationManager,
      IEnvironmentConfigurationProvider environmentConfigurationProvider,
      ISystemInfoService systemInfoService,
      ILoggerFactory loggerFactory,
      ITelemetryClient telemetryClient)
    {
      _rootConfigurationManager = rootConfigurationManager;
      _environmentConfigurationProvider = environmentConfigurationProvider;
      _systemInfoService = systemInfoService;
      _telemetryClient = telemetryClient;
      _logger = loggerFactory.CreateLogger<EnvironmentInfoTask>();
    }

    public async Task Execute(
      EnvironmentInfoTaskOptions options)
    {
      options.Validate();

      var rootConfiguration = await _rootConfigurationManager.ResolveRootConfiguration(options.Config);
      // EnvironmentName is optional in the options; a null name is passed through as is, and the
      // provider decides which environment it resolves to.
      EnvironmentConfiguration environment = await _environmentConfigurationProvider
          .GetEnvironmentConfigurationAsync(options.Config, options.EnvironmentName);

      try
      {
        SystemInfoModel systemInfoModel = await _systemInfoService.GetSystemInfoAsync(environment);
        var infoReport = new InfoReport();

        foreach (var infoLine in GetEnvironmentInfo(environment))
        {
          infoReport.AddLine(infoLine);
        }

        foreach (var infoLine in GetSystemInfo(systemInfoModel))
        {
          infoReport.AddLine(infoLine);
        }

        _logger.LogConsoleInformation(infoReport.Build());

        if (rootConfiguration.Settings.TelemetryEnabled)
        {
          await _telemetryClient.Track("EnvironmentInfo", (Dictionary<string, object>)null);
        }
      }
      catch (SmsVersionIncompatibleException e)
      {
        // Only this exception is caught; any other failure from the lookup or the query still
        // propagates.
        _logger.LogError(e.Message);
      }
    }

    private static IEnumerable<ReportLine> GetEnvironmentInfo(EnvironmentConfiguration environment)
    {
      return new[]
      {
        new ReportLine { Title = "Name", Value = environment.Name },
        new ReportLine { Title = "CM Host", Value = environment.Host.AbsoluteUri },
      };
    }

    /// <summary>
    /// The management service's own Name becomes the row title, so that label comes from the
    /// server.
    /// </summary>
    private static IEnumerable<ReportLine> GetSystemInfo(SystemInfoModel systemInfo)
    {
      return new[]
      {
        new ReportLine { Title = "Instance Version", Value = systemInfo.SitecoreInfo },
        new ReportLine { Title = systemInfo.ManagementServices.Name, Value = systemInfo.ManagementServices.Version },
      };
    }

    private class ReportLine
    {
      public string Title { get; set; }
      public string Value { get; set; }
    }

    private class InfoReport
    {
      private const string _separator = ":";

      public void AddLine(ReportLine line)
      {
        if (line == null)
          throw new System.ArgumentNullException(nameof(line));

        _lines.Add(line);
      }

      public string Build()
      {
        // Max throws on an empty list, so Build needs at least one line; Execute always adds four
        // lines before calling it.
        var longestTitleLength = _lines.Max(l => l.Title.Length);
        var builder = new StringBuilder();

        foreach (var line in _lines)
        {
          // Pads "title:" to the longest title plus one so values line up; for example, if
          // Instance Version (16) is the longest, "Name:" is padded to 17 characters, then a space
          // follows, so each value starts in column 19.
          string title = $"{line.Title}:".PadRight(longestTitleLength + _separator.Length);
          builder.AppendLine($"{title} {line.Value}");
        }

        return builder.ToString();
      }

      public override string ToString()
      {
        return Build();
      }

      /// <summary>
      /// The list keeps insertion order, which is also the print order.
      /// </summary>
      private readonly ICollection<ReportLine> _lines = new List<ReportLine>();
    }
  }
}
