/*
 * Defines the list subcommand under plugin, with only config and verbosity options; Handle runs
 * ListOfPluginsTask and returns 0 when it completes.
 */
using System;
using System.Threading.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using TaskType = Sitecore.Devex.Client.Cli.Extensibility.Tasks.ListOfPluginsTask;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    public class PluginListCommand : SubcommandBase<TaskType, PluginListArgs>
    {
        public PluginListCommand(IServiceProvider container) : base("list", "Lists the plugins of sitecore.json and whether they loaded", container)
        {
            AddOption(ArgOptions.Config);
            AddOption(ArgOptions.Verbose);
            AddOption(ArgOptions.Trace);
        }

        protected override async Task<int> Handle(TaskType task, PluginListArgs args)
        {
            try
            {
                await task.Execute(args).ConfigureAwait(false);
                return 0;
            }
            catch (Exception ex)
            {
                // The telemetry call is awaited with ConfigureAwait(false) like the task, and
                // throw; keeps the original stack trace.
                await HandleTelemetryException(args.Config, GetType().Name, ex.Message).ConfigureAwait(false);
                throw;
            }
        }
    }
}
