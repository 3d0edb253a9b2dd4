/*
 * Provides a base for CLI commands. It binds parsed command-line values to TArgs, sets the log
 * level from any verbosity flags, and builds a fresh TTask from the service container. It then
 * passes both to the derived Handle and returns its exit code. Exceptions are turned into console
 * messages and exit code 1. An exception type not recognised by the logging switch is rethrown
 * wrapped instead. Derived commands can also report failures to telemetry through the shared root
 * configuration manager.
 */
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.CommandLine.Invocation;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using GraphQL.Client.Http;
using GraphQL.Common.Exceptions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Exceptions;
using Sitecore.DevEx.Logging;
using Sitecore.DevEx.Telemetry.Client.Abstractions;
using Thinktecture.Extensions.Configuration;

namespace Sitecore.Devex.Client.Cli.Extensibility.Subcommands
{
  /// <summary>
  /// TTask is the work object built per run, and TArgs is the type that parsed options bind to.
  /// </summary>
  [ExcludeFromCodeCoverage]
  public abstract class SubcommandBase<TTask, TArgs> : Command, ISubcommand
  {
    private readonly IServiceProvider _container;
    private readonly ILoggingConfiguration _loggingConfiguration;
    private readonly ILogger _logger;
    private readonly ITelemetryClient _telemetryClient;
    /// <summary>
    /// Exposed to derived commands so they can resolve the root configuration themselves.
    /// </summary>
    protected readonly IRootConfigurationManager ConfigurationManager;

    /// <summary>
    /// Required services are resolved here, so a missing registration fails when the command is
    /// constructed, not when it runs.
    /// </summary>
    protected SubcommandBase(string name, string description, IServiceProvider container) : base(name, description)
    {
      _container = container ?? throw new ArgumentNullException(nameof(container));
      _loggingConfiguration = container.GetRequiredService<ILoggingConfiguration>();
      _logger = container.GetRequiredService<ILogger<SubcommandBase<TTask, TArgs>>>();
      _telemetryClient = container.GetRequiredService<ITelemetryClient>();
      ConfigurationManager = container.GetRequiredService<IRootConfigurationManager>();

      // System.CommandLine binds the parsed options to a TArgs instance and calls HandleInternal
      // with it.
      Handler = CommandHandler.Create<TArgs>(HandleInternal);
    }

    /// <summary>
    /// Creates a new TTask for each invocation, filling its constructor parameters from the
    /// container. Derived commands may override this to supply their own instance.
    /// </summary>
    protected virtual TTask Activate()
    {
      return ActivatorUtilities.CreateInstance<TTask>(_container);
    }

    /// <summary>
    /// Returns the process exit code for the command.
    /// </summary>
    protected abstract Task<int> Handle(TTask task, TArgs args);

    /// <summary>
    /// An args type that does not implement IVerbosityArgs leaves the log level as it was. Activate
    /// runs inside the try, so construction failures are reported the same way as failures in
    /// Handle.
    /// </summary>
    protected async Task<int> HandleInternal(TArgs args)
    {
      if (args is IVerbosityArgs verbosityArgs)
      {
        if (verbosityArgs.Trace)
        {
          _loggingConfiguration.SetLevel(LogLevel.Trace);
        }
        else if (verbosityArgs.Verbose)
        {
          _loggingConfiguration.SetLevel(LogLevel.Debug);
        }
        else
        {
          _loggingConfiguration.SetLevel(LogLevel.Information);
        }
      }

      try
      {
        return await Handle(Activate(), args);
      }
      catch (Exception ex)
      {
        HandleExceptionMessageConsoleLogging(ex, _logger);

        return 1;
      }
    }

    /// <summary>
    /// Sends the exception to telemetry only when the resolved configuration has telemetry enabled.
    /// </summary>
    public async Task HandleTelemetryException(string config, string operationName, string exceptionMessage, Dictionary<string, object> additionalData = null)
    {
      var rootConfiguration = await ConfigurationManager.ResolveRootConfiguration(config);
      if (rootConfiguration.Settings.TelemetryEnabled)
      {
        await _telemetryClient.TrackException(operationName, exceptionMessage, additionalData);
      }
    }

    /// <summary>
    /// Aggregate exceptions are flattened, and each inner exception is handled in order. A
    /// DuplicatedPackageException stops processing at once, without logging anything more. An
    /// unrecognised type throws a wrapper around the outer exception, so later entries are skipped,
    /// while earlier messages remain logged. Example: an aggregate of two HttpRequestExceptions
    /// with the same message logs a single error line.
    /// </summary>
    private static void HandleExceptionMessageConsoleLogging(Exception exception, ILogger logger)
    {
      var exceptions = new List<Exception>();

      if (exception is AggregateException aggregateException)
      {
        exceptions.AddRange(aggregateException.Flatten().InnerExceptions);
      }
      else
      {
        exceptions.Add(exception);
      }

      // Message texts already logged in this call, used to suppress repeats.
      var seen = new HashSet<string>();

      foreach (var currentException in exceptions)
      {
        switch (currentException)
        {
          case DuplicatedPackageException _:

            return;

          case GraphQLHttpException _:
          case GraphQLException _:
          case IMessageOnlyException _:
          {
            LogErrorMessageOnce(logger, seen, currentException);
            break;
          }

          case OperationCanceledException _:
          {
            // Cancellation is logged as a warning every time, without deduplication. The details
            // appear only in verbose output.
            logger.LogConsole(LogLevel.Warning, "Execution was cancelled. This occurs when the task is killed or requests timeout.");
            logger.LogConsoleVerbose(currentException.Message + Environment.NewLine + currentException.StackTrace, ConsoleColor.DarkGray);

            break;
          }

          case HttpRequestException _:
          {
            LogErrorMessageOnce(logger, seen, currentException);
            break;
          }

          default:
          {
            throw new Exception("Unhandled exception", exception);
          }
        }
      }
    }

    /// <summary>
    /// Logs each distinct message once. When Debug is enabled, the type name is prefixed, as in
    /// "[HttpRequestException] message", and inner exceptions are listed.
    /// </summary>
    private static void LogErrorMessageOnce(ILogger logger, HashSet<string> seen, Exception exception)
    {
      if (!seen.Contains(exception.Message))
      {
        var exceptionMessage = logger.IsEnabled(LogLevel.Debug) ? $"[{exception.GetType().Name}] {exception.Message}" : exception.Message;
        logger.LogConsole(LogLevel.Error, EventIds.ApplicationError, exceptionMessage, ConsoleColor.Red);

        if (exception.StackTrace != null)
        {
          logger.LogTrace(exception.StackTrace);
        }

        if (logger.IsEnabled(LogLevel.Debug))
        {
          LogInnerExceptionMessages(exception, logger);
        }

        seen.Add(exception.Message);
      }
    }

    /// <summary>
    /// Walks the InnerException chain, marking depth with repeated "&gt;": the first inner gets
    /// "&gt;", the second "&gt;&gt;".
    /// </summary>
    private static void LogInnerExceptionMessages(Exception exception, ILogger logger)
    {
      var innerException = exception;
      var level = 1;
      while (innerException.InnerException != null)
      {
        innerException = innerException.InnerException;
        logger.LogConsoleVerbose(new string('>', level) + " [" + innerException.GetType().Name + "] " + innerException.Message);

        if (innerException.StackTrace != null)
        {
          logger.LogTrace(innerException.StackTrace);
        }

        level++;
      }
    }
  }
}
