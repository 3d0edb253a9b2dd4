/*
 * Defines the info subcommand: besides config and verbosity it takes an environment name, and
 * Handle runs EnvironmentInfoTask with those arguments.
 */
using System;
using System.Threading.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using TaskType = Sitecore.DevEx.Client.Tasks.Environment.EnvironmentInfoTask;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    public class EnvironmentInfoCommand : SubcommandBase<TaskType, EnvironmentInfoArgs>
    {
        public EnvironmentInfoCommand(IServiceProvider container) : base("info", "Shows the server's version information for an environment", container)
        {
            AddOption(ArgOptions.Config);
            AddOption(ArgOptions.EnvironmentName);
            AddOption(ArgOptions.Verbose);
            AddOption(ArgOptions.Trace);
        }

        protected override async Task<int> Handle(TaskType task, EnvironmentInfoArgs args)
        {
            try
            {
                // ConfigureAwait(false) lets the rest of Handle continue on any thread, since
                // nothing after the await needs the caller's context.
                await task.Execute(args).ConfigureAwait(false);
                return 0;
            }
            catch (Exception ex)
            {
                // Failures are reported, then rethrown as they are.
                await HandleTelemetryException(args.Config, GetType().Name, ex.Message).ConfigureAwait(false);
                throw;
            }
        }
    }
}
