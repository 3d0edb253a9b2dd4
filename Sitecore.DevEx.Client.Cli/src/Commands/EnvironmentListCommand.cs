/*
 * Defines the list subcommand under environment, with only config and verbosity options; Handle
 * runs GetEnvironmentsTask and returns 0 if it does not throw.
 */
using System;
using System.Threading.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using TaskType = Sitecore.DevEx.Client.Tasks.Environment.GetEnvironmentsTask;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    public class EnvironmentListCommand : SubcommandBase<TaskType, EnvironmentListArgs>
    {
        public EnvironmentListCommand(IServiceProvider container) : base("list", "Lists the environments", container)
        {
            AddOption(ArgOptions.Config);
            AddOption(ArgOptions.Verbose);
            AddOption(ArgOptions.Trace);
        }

        protected override async Task<int> Handle(TaskType task, EnvironmentListArgs args)
        {
            try
            {
                await task.Execute(args).ConfigureAwait(false);
                return 0;
            }
            catch (Exception ex)
            {
                // On failure the type name EnvironmentListCommand is sent with the message, and
                // the exception is rethrown with its stack.
                await HandleTelemetryException(args.Config, GetType().Name, ex.Message).ConfigureAwait(false);
                throw;
            }
        }
    }
}
