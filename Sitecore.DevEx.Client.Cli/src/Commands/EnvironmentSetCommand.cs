/*
 * Defines the set subcommand: the parsed config path and environment name reach SetEnvironmentTask
 * through EnvironmentSetArgs, and 0 is returned once the task finishes.
 */
using System;
using System.Threading.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using TaskType = Sitecore.DevEx.Client.Tasks.Environment.SetEnvironmentTask;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    public class EnvironmentSetCommand : SubcommandBase<TaskType, EnvironmentSetArgs>
    {
        public EnvironmentSetCommand(IServiceProvider container) : base("set", "Makes an environment the default", container)
        {
            AddOption(ArgOptions.Config);
            AddOption(ArgOptions.EnvironmentName);
            AddOption(ArgOptions.Verbose);
            AddOption(ArgOptions.Trace);
        }

        protected override async Task<int> Handle(TaskType task, EnvironmentSetArgs args)
        {
            try
            {
                await task.Execute(args).ConfigureAwait(false);
                return 0;
            }
            catch (Exception ex)
            {
                // The telemetry report is awaited before rethrowing, so it completes before the
                // exception leaves Handle; a report that throws hides the original.
                await HandleTelemetryException(args.Config, GetType().Name, ex.Message).ConfigureAwait(false);
                throw;
            }
        }
    }
}
