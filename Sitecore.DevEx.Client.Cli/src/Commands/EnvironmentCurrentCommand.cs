/*
 * Defines the current subcommand, which takes only the config and verbosity options and runs
 * CurrentEnvironmentTask, returning 0 when it completes.
 */
using System;
using System.Threading.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using TaskType = Sitecore.DevEx.Client.Tasks.Environment.CurrentEnvironmentTask;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    public class EnvironmentCurrentCommand : SubcommandBase<TaskType, EnvironmentCurrentArgs>
    {
        public EnvironmentCurrentCommand(IServiceProvider container) : base("current", "Shows the default environment", container)
        {
            AddOption(ArgOptions.Config);
            AddOption(ArgOptions.Verbose);
            AddOption(ArgOptions.Trace);
        }

        protected override async Task<int> Handle(TaskType task, EnvironmentCurrentArgs args)
        {
            try
            {
                await task.Execute(args).ConfigureAwait(false);
                return 0;
            }
            catch (Exception ex)
            {
                // A failure is reported with the config path and command name before being
                // rethrown unchanged, so no exit code is returned from here.
                await HandleTelemetryException(args.Config, GetType().Name, ex.Message).ConfigureAwait(false);
                throw;
            }
        }
    }
}
