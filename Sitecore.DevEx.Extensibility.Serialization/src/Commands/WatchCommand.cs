/*
 * Pairs WatchArgs, the watch task options plus verbosity flags, with a command that runs
 * WatchTask. On failure it reports the exception to HandleTelemetryException, plays an audible
 * alert on Windows, and rethrows, so a long-running watch that stops is noticed even when nobody
 * is looking at the console.
 */
using JetBrains.Annotations;
using Sitecore.DevEx.Extensibility.Serialization.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Extensibility.Serialization.Commands
{
    [PublicAPI]
    [ExcludeFromCodeCoverage]
    public class WatchArgs :
        WatchTaskOptions,
        IVerbosityArgs
    {
        public bool Verbose { get; set; }

        public bool Trace { get; set; }
    }

    /// <summary>
    /// Watch sync command. Used to pull item updates from CM.
    /// </summary>
    [PublicAPI]
    [ExcludeFromCodeCoverage]
    public class WatchCommand :
        SubcommandBase<WatchTask, WatchArgs>
    {
        public WatchCommand(IServiceProvider container)
            : base("watch", "Watches item changes in Sitecore and pulls them to disk.", container)
        {
            // SkipPull and AllowFileChanges are watch-specific options, while the others match
            // those registered by the sync commands.
            AddOption(ArgOptions.EnvironmentName);
            AddOption(ArgOptions.Include);
            AddOption(ArgOptions.Exclude);
            AddOption(ArgOptions.SkipPull);
            AddOption(ArgOptions.AllowFileChanges);
            AddOption(ArgOptions.Config);
            AddOption(ArgOptions.Verbose);
            AddOption(ArgOptions.Trace);
        }

        protected override async Task<int> Handle(WatchTask task, WatchArgs args)
        {
            try
            {
                await task.Execute(args).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // The operation name is the runtime type name, for example "WatchCommand" when no
                // subclass is used.
                await this.HandleTelemetryException(
                    config: args.Config,
                    operationName: this.GetType().Name,
                    exceptionMessage: exception.Message);

                // Telemetry runs first and the exception is rethrown after the tones, so the alert
                // delays the error by about 775 ms but never replaces it.
                BeepBeepBeep();
                
                throw;
            }

            return 0;
        }

        /// <summary>
        /// Plays three falling tones on Windows, blocking the calling thread for their length.
        /// </summary>
        private static void BeepBeepBeep()
        {
            // Console.Beep with frequency and duration works on Windows only; elsewhere it would
            // throw and hide the real error.
            if (!System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                return;
            }

            // The tones are 2000, 1000 and 500 Hz at 200 ms each, with pauses of 100 and 75 ms:
            // 200+100+200+75+200 = 775 ms in total.
            Console.Beep(2000, 200);
            Thread.Sleep(100);
            Console.Beep(1000, 200);
            Thread.Sleep(75);
            Console.Beep(500, 200);
        }
    }
}
