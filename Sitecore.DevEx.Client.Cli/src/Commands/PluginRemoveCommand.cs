/*
 * Defines the remove subcommand under plugin: the config path and plugin name are parsed into
 * PluginRemoveArgs and passed to RemovePluginTask; unlike add, no version option is taken.
 */
using System;
using System.Threading.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using TaskType = Sitecore.Devex.Client.Cli.Extensibility.Tasks.RemovePluginTask;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    public class PluginRemoveCommand : SubcommandBase<TaskType, PluginRemoveArgs>
    {
        public PluginRemoveCommand(IServiceProvider container) : base("remove", "Removes a plugin from sitecore.json", container)
        {
            AddOption(ArgOptions.Config);
            AddOption(ArgOptions.PluginName);
            AddOption(ArgOptions.Verbose);
            AddOption(ArgOptions.Trace);
        }

        protected override async Task<int> Handle(TaskType task, PluginRemoveArgs args)
        {
            try
            {
                await task.Execute(args).ConfigureAwait(false);
                return 0;
            }
            catch (Exception ex)
            {
                // A failure is reported with this command's name and rethrown.
                await HandleTelemetryException(args.Config, GetType().Name, ex.Message).ConfigureAwait(false);
                throw;
            }
        }
    }
}
