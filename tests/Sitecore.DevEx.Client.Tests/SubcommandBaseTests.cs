/*
 * Builds a small command around a task whose work is a delegate each test supplies, wires it to a
 * capturing logger in a service container, and invokes it through System.CommandLine with a
 * TestConsole. Each test makes the task succeed or throw a different exception or mix of
 * exceptions, then checks the exit code, the log entries by level and, for an unknown failure, the
 * console's error text. ProbeCommand itself always returns 0, so every other exit code and every
 * message comes from how SubcommandBase handles what the task throws.
 */
using System;
using System.Collections.Concurrent;
using System.CommandLine;
using System.CommandLine.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using GraphQL.Client.Http;
using GraphQL.Common.Exceptions;
using GraphQL.Common.Response;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client;
using Sitecore.DevEx.Client.Tasks;
using Sitecore.DevEx.Configuration.Exceptions;
using Sitecore.DevEx.Telemetry;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using Thinktecture.Extensions.Configuration;
using Xunit;

namespace Sitecore.DevEx.Client.Tests
{
    /// <summary>
    /// The command base's rules for turning what a task throws into console output and an exit code,
    /// run through System.CommandLine as the program runs its commands.
    /// </summary>
    public class SubcommandBaseTests
    {
        /// <summary>
        /// Verbose and Trace pair with the --verbose and --trace options ProbeCommand adds.
        /// </summary>
        public class ProbeArgs : IVerbosityArgs
        {
            public bool Verbose { get; set; }

            public bool Trace { get; set; }
        }

        /// <summary>
        /// Its only work is the delegate it was built with, so whatever that delegate throws
        /// reaches Handle unchanged.
        /// </summary>
        public class ProbeTask
        {
            private readonly Func<Task> _run;

            public ProbeTask(Func<Task> run) => _run = run;

            public Task Execute() => _run();
        }

        /// <summary>
        /// Handle returns 0 after the task finishes, so any exit code of 1 in these tests comes
        /// from the base class's handling of the exception.
        /// </summary>
        private class ProbeCommand : SubcommandBase<ProbeTask, ProbeArgs>
        {
            public ProbeCommand(IServiceProvider container) : base("probe", "Runs the probe task.", container)
            {
                AddOption(new Option<bool>(new[] { "--verbose", "-v" }));
                AddOption(new Option<bool>(new[] { "--trace", "-t" }));
            }

            protected override async Task<int> Handle(ProbeTask task, ProbeArgs args)
            {
                await task.Execute();
                return 0;
            }
        }

        /// <summary>
        /// Serves as both provider and logger for every category, keeps every level since IsEnabled
        /// is always true, and stores each formatted message with its level in arrival order.
        /// </summary>
        private class LogSink : ILoggerProvider, ILogger
        {
            public ConcurrentQueue<(LogLevel Level, string Message)> Entries { get; } = new ConcurrentQueue<(LogLevel, string)>();

            public ILogger CreateLogger(string categoryName) => this;

            /// <summary>
            /// TrimEnd drops trailing whitespace and line breaks so assertions can compare exact
            /// text.
            /// </summary>
            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
                => Entries.Enqueue((logLevel, formatter(state, exception).TrimEnd()));

            public bool IsEnabled(LogLevel logLevel) => true;

            public IDisposable BeginScope<TState>(TState state) => null;

            public void Dispose()
            {
            }

            /// <summary>
            /// Returns the messages of one level in the order they were logged.
            /// </summary>
            public string[] At(LogLevel level) => Entries.Where(e => e.Level == level).Select(e => e.Message).ToArray();
        }

        private static async Task<(int ExitCode, LogSink Log, TestConsole Console)> Run(Func<Task> task, params string[] options)
        {
            var log = new LogSink();
            // The Func<Task> registered as a singleton is the only constructor parameter ProbeTask
            // has.
            var services = new ServiceCollection()
                .AddLogging(builder => builder.AddProvider(log).AddLoggingConfiguration(new LoggingConfiguration()))
                .AddDevExConfiguration()
                .AddLoggerTelemetryClient()
                .AddSingleton(task);

            // The command is registered under the name "probe" on a root command, as the program
            // registers its subcommands.
            var root = new RootCommand { new ProbeCommand(services.BuildServiceProvider()) };
            var console = new TestConsole();
            // Prepending "probe" selects the subcommand so the given options apply to it; output
            // goes to the TestConsole, whose error text the last test reads.
            var exitCode = await root.InvokeAsync(new[] { "probe" }.Concat(options).ToArray(), console);
            return (exitCode, log, console);
        }

        [Fact]
        public async Task SuccessExitsWithZeroAndPrintsNoError()
        {
            var (exitCode, log, _) = await Run(() => Task.CompletedTask);

            Assert.Equal(0, exitCode);
            Assert.Empty(log.At(LogLevel.Error));
        }

        [Fact]
        public async Task KnownFailuresPrintEachMessageOnceAndExitWithOne()
        {
            // Two failures share one message, so five exceptions give four expected messages after
            // Distinct.
            var failures = new Exception[]
            {
                new TaskValidationException("Option Name is required."),
                new TaskValidationException("Option Name is required."),
                new GraphQLHttpException(new HttpResponseMessage(HttpStatusCode.BadGateway)),
                new GraphQLException(new GraphQLError { Message = "Field 'x' does not exist." }),
                new HttpRequestException("Connection refused."),
            };

            // The failures arrive wrapped in one AggregateException, so the base class has to look
            // at each inner exception.
            var (exitCode, log, _) = await Run(() => throw new AggregateException(failures));

            Assert.Equal(1, exitCode);
            // Assert.Equal compares the sequences in order, so each distinct message must be
            // logged once at Error level, in the order of the inner exceptions.
            Assert.Equal(failures.Select(f => f.Message).Distinct(), log.At(LogLevel.Error));
        }

        [Fact]
        public async Task VerboseNamesTheExceptionType()
        {
            var (exitCode, log, _) = await Run(() => throw new TaskValidationException("Option Name is required."), "-v");

            Assert.Equal(1, exitCode);
            // With -v the message is prefixed with the exception's type name in brackets.
            Assert.Equal(new[] { "[TaskValidationException] Option Name is required." }, log.At(LogLevel.Error));
        }

        [Fact]
        public async Task CancellationWarnsAndShowsTheCancelledOperationWhenVerbose()
        {
            // A cancellation wrapped in an AggregateException is reported as a warning, not as an
            // error.
            var (exitCode, log, _) = await Run(() => throw new AggregateException(new OperationCanceledException("The request timed out.")), "-v");

            Assert.Equal(1, exitCode);
            Assert.Equal(new[] { "Execution was cancelled. This occurs when the task is killed or requests timeout." }, log.At(LogLevel.Warning));
            // Only the start of the debug entry is checked, since it begins with the cancelled
            // operation's message.
            Assert.Contains(log.At(LogLevel.Debug), m => m.StartsWith("The request timed out."));
            Assert.Empty(log.At(LogLevel.Error));
        }

        [Fact]
        public async Task DuplicatedPackageEndsReportingSilently()
        {
            // A duplicated package next to another failure silences all reporting, including the
            // validation message, though the exit code is still 1.
            var (exitCode, log, _) = await Run(() => throw new AggregateException(
                new DuplicatedPackageException("Sitecore.DevEx.Extensibility.Serialization is listed twice."),
                new TaskValidationException("Option Name is required.")));

            Assert.Equal(1, exitCode);
            Assert.Empty(log.Entries);
        }

        [Fact]
        public async Task UnknownFailureEscapesToTheCommandLineHandler()
        {
            // An exception type outside the handled ones passes through SubcommandBase untouched.
            var (exitCode, log, console) = await Run(() => throw new InvalidOperationException("Sequence contains no elements"));

            Assert.Equal(1, exitCode);
            // The failure is not logged; instead System.CommandLine's handler writes "Unhandled
            // exception" and the message to the console's error output.
            Assert.Empty(log.At(LogLevel.Error));
            var error = console.Error.ToString();
            Assert.Contains("Unhandled exception", error);
            Assert.Contains("Sequence contains no elements", error);
        }
    }
}
