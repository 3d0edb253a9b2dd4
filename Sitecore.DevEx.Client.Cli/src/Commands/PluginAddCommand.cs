/*
 * Defines the add subcommand under plugin: it takes the config path, a plugin name and a version,
 * and runs AddPluginTask with them, returning 0 on success.
 */
using System;
using System.Threading.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using TaskType = Sitecore.Devex.Client.Cli.Extensibility.Tasks.AddPluginTask;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    public class PluginAddCommand : SubcommandBase<TaskType, PluginAddArgs>
    {
        public PluginAddCommand(IServiceProvider container) : base("add", "Installs a plugin from the NuGet sources and adds it to sitecore.json", container)
        {
            AddOption(ArgOptions.Config);
            AddOption(ArgOptions.PluginName);
            AddOption(ArgOptions.PluginVersion);
            AddOption(ArgOptions.Verbose);
            AddOption(ArgOptions.Trace);
        }

        protected override async Task<int> Handle(TaskType task, PluginAddArgs args)
        {
            try
            {
                await task.Execute(args).ConfigureAwait(false);
                return 0;
            }
            catch (Exception ex)
            {
                // Any exception from the task is reported with the config path and the name
                // PluginAddCommand, then rethrown so the failure still ends the command.
                await HandleTelemetryException(args.Config, GetType().Name, ex.Message).ConfigureAwait(false);
                throw;
            }
        }
    }
}
