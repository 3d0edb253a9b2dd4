// Stand-in for Thinktecture.Extensions.Logging.Configuration, which NuGet does not serve.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;

namespace Thinktecture.Extensions.Configuration
{
  /// <summary>
  /// Keeps the levels set through <see cref="SetLevel"/> as rules of LoggerFilterOptions and tells
  /// the options monitor when they change, so the logger factory applies them to every logger,
  /// also those created before. Plug it in with
  /// <see cref="LoggingConfigurationExtensions.AddLoggingConfiguration"/>.
  /// </summary>
  public class LoggingConfiguration : ILoggingConfiguration, IConfigureOptions<LoggerFilterOptions>, IOptionsChangeTokenSource<LoggerFilterOptions>
  {
    private readonly object _lock = new object();
    private readonly Dictionary<(string Category, string Provider), LogLevel> _levels = new Dictionary<(string, string), LogLevel>();
    private CancellationTokenSource _changed = new CancellationTokenSource();

    public string Name => Options.DefaultName;

    public IChangeToken GetChangeToken()
    {
      lock (_lock)
        return new CancellationChangeToken(_changed.Token);
    }

    public void Configure(LoggerFilterOptions options)
    {
      lock (_lock)
      {
        foreach (KeyValuePair<(string Category, string Provider), LogLevel> level in _levels)
          options.Rules.Add(new LoggerFilterRule(level.Key.Provider, level.Key.Category, level.Value, null));
      }
    }

    public void SetLevel(LogLevel level, string category = null, string provider = null)
    {
      CancellationTokenSource changed;
      lock (_lock)
      {
        _levels[(category, provider)] = level;
        changed = _changed;
        _changed = new CancellationTokenSource();
      }
      changed.Cancel();
    }
  }

  public static class LoggingConfigurationExtensions
  {
    /// <summary>
    /// Lets <paramref name="configuration"/> change the levels of the loggers this builder sets up.
    /// </summary>
    public static ILoggingBuilder AddLoggingConfiguration(this ILoggingBuilder builder, LoggingConfiguration configuration)
    {
      if (configuration == null)
        throw new ArgumentNullException(nameof(configuration));
      builder.Services.AddSingleton<ILoggingConfiguration>(configuration);
      builder.Services.AddSingleton<IConfigureOptions<LoggerFilterOptions>>(configuration);
      builder.Services.AddSingleton<IOptionsChangeTokenSource<LoggerFilterOptions>>(configuration);
      return builder;
    }
  }
}
