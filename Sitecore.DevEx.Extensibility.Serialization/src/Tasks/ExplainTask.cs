/*
 * Reports whether an item path in a given database is covered by any include in the serialization
 * module configuration, and where its serialized file would sit on disk. Execute resolves the root
 * configuration and reads every module. It then walks each module's includes for the requested
 * database in order, and the first include whose path test passes ends the run after its details
 * and physical path are printed. Each include's diagnostic output goes to its own BufferingLogger.
 * Messages from includes that did not match are written only once no include has matched, grouped
 * under their module namespace and include path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Models;
using Sitecore.DevEx.Telemetry.Client.Abstractions;

namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
  public class ExplainTask
  {
    private readonly IRootConfigurationManager _rootConfigurationManager;
    private readonly ISerializationModuleConfigurationManager _serializationConfigurationManager;
    private readonly ISerializationFormatter _serializationFormatter;
    private readonly ILoggerFactory _loggerFactory;
    private readonly ILogger _logger;
    private readonly IExternalPackageResolver _externalPackageResolver;
    private readonly ITelemetryClient _telemetryClient;

    public ExplainTask(
      ILoggerFactory loggerFactory,
      IRootConfigurationManager rootConfigurationManager,
      ISerializationModuleConfigurationManager serializationConfigurationManager,
      ISerializationFormatter serializationFormatter,
      IExternalPackageResolver externalPackageResolver,
      ITelemetryClient telemetryClient)
    {
      _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
      _logger = loggerFactory.CreateLogger<ExplainTask>();
      _rootConfigurationManager = rootConfigurationManager ?? throw new ArgumentNullException(nameof(rootConfigurationManager));
      _serializationConfigurationManager = serializationConfigurationManager ?? throw new ArgumentNullException(nameof(serializationConfigurationManager));
      _serializationFormatter = serializationFormatter ?? throw new ArgumentNullException(nameof(serializationFormatter));
      _externalPackageResolver = externalPackageResolver ?? throw new ArgumentNullException(nameof(externalPackageResolver));
      _telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
    }

    /// <summary>
    /// Validation runs first, so Database is already defaulted to master before it is compared with
    /// each include's database.
    /// </summary>
    public async Task Execute(ExplainTaskOptions options)
    {
      options.Validate();

      var rootConfig = await _rootConfigurationManager.ResolveRootConfiguration(options.Config);
      var configs = await _serializationConfigurationManager.ReadSerializationConfiguration(rootConfig, new ModuleGlobResolver(_loggerFactory.CreateLogger<ModuleGlobResolver>(), _externalPackageResolver), null, null);
      var path = ItemPath.FromPathString(options.Path);

      // The path provider sees only the includes of the requested database, matched
      // case-insensitively, so the physical path is resolved among those includes alone.
      var pathProvider = new FilesystemPathProvider(configs
          .SelectMany(module => module.Items.Includes)
          .Where(treeSpec => treeSpec.Database.Equals(options.Database, StringComparison.OrdinalIgnoreCase))
        , _loggerFactory);

      var nonMatchingTreeSpecs = new List<(SerializationModuleConfiguration, TreeSpec, BufferingLogger)>();

      foreach (var config in configs)
      {
        foreach (var treeSpec in config.Items.Includes)
        {
          // A fresh buffer per include keeps each include's explanation separate; buffers made for
          // includes in other databases are never flushed.
          var bufferingLogger = new BufferingLogger(_logger);

          if (treeSpec.Database.Equals(options.Database, StringComparison.OrdinalIgnoreCase))
          {
            if (treeSpec.IncludesPath(path, bufferingLogger))
            {
              using (_logger.BeginScope(config.Namespace))
              using (_logger.BeginScope(treeSpec.Path))
              {
                // The returned operations are discarded; whatever this call logs into the buffer
                // is written by the next line inside the namespace and path scopes.
                treeSpec.GetAllowedPushOperationsForItem(path, bufferingLogger);

                bufferingLogger.Flush();
                _logger.LogConsoleInformation($"Path {path.ToPathString()} of {options.Database} database is included!", foregroundColor: ConsoleColor.Green);
              }

              var physicalPath = pathProvider.GetPhysicalPathForItemPath(path, _serializationFormatter.Extension);

              // A blank physical path skips both the file check and any physical-path output.
              if (!string.IsNullOrWhiteSpace(physicalPath))
              {
                if (System.IO.File.Exists(physicalPath))
                {
                  _logger.LogConsoleInformation($"Physical path:{Environment.NewLine}{physicalPath}");
                }
                else
                {
                  _logger.LogWarning($"Serialized file not present at:{Environment.NewLine}{physicalPath}", Array.Empty<object>());
                }
              }

              // Returning here makes the first matching include win. Later modules are not
              // checked, telemetry is not tracked, and buffers of earlier non-matching includes
              // are never flushed.
              return;
            }

            nonMatchingTreeSpecs.Add((config, treeSpec, bufferingLogger));
          }
        }
      }

      // Reached only when no include matched; each buffered explanation is written in the order
      // the includes were visited.
      foreach (var (config, treeSpec, logger) in nonMatchingTreeSpecs)
        using (_logger.BeginScope(config.Namespace))
        using (_logger.BeginScope(treeSpec.Path.ToPathString()))
          logger.Flush();

      if (rootConfig.Settings.TelemetryEnabled)
      {
        await _telemetryClient.Track("ExplainCommand", null);
      }

      _logger.LogConsoleInformation($"Path {path.ToPathString()} of {options.Database} database is not included in any module configuration.", foregroundColor: ConsoleColor.Red);
    }

    /// <summary>
    /// Logger that holds formatted messages in memory until Flush. IsEnabled and BeginScope pass
    /// straight to the inner logger, so a scope opened through it applies to the inner logger at
    /// the moment of writing, not to the queued entries.
    /// </summary>
    private class BufferingLogger : ILogger
    {
      private readonly ILogger _innerLogger;
      private readonly Queue<LogEntry> _entries = new Queue<LogEntry>();

      public BufferingLogger(ILogger innerLogger)
      {
        _innerLogger = innerLogger;
      }

      public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
      {
        // The message is formatted at log time, falling back to state.ToString() without a
        // formatter; the exception object itself is not kept.
        string message = formatter != null ? formatter(state, exception) : state.ToString();
        _entries.Enqueue(new LogEntry(logLevel, eventId, message));
      }

      public bool IsEnabled(LogLevel logLevel)
      {
        return _innerLogger.IsEnabled(logLevel);
      }

      public IDisposable BeginScope<TState>(TState state)
      {
        return _innerLogger.BeginScope(state);
      }

      public void Flush()
      {
        // Draining empties the queue in first-in, first-out order, so a second Flush writes
        // nothing.
        while (_entries.Count > 0)
        {
          var entry = _entries.Dequeue();
          #pragma warning disable CA2254 // Template should be a static expression
          // Each entry is replayed with its original level and event id, but without an exception.
          _innerLogger.Log(entry.LogLevel, entry.EventId, entry.Message);
          #pragma warning restore CA2254 // Template should be a static expression
        }
      }

      private class LogEntry
      {
        public LogLevel LogLevel { get; }
        public EventId EventId { get; }
        public string Message { get; }

        public LogEntry(LogLevel logLevel, EventId eventId, string message)
        {
          LogLevel = logLevel;
          EventId = eventId;
          Message = message;
        }
      }
    }
  }
}
