/*
 * Defines the init subcommand under plugin; it shares its name with the top-level init, which
 * works because Program places each under a different parent command.
 */
using System;
using System.Threading.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using TaskType = Sitecore.Devex.Client.Cli.Extensibility.Tasks.PluginInitTask;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    public class PluginInitCommand : SubcommandBase<TaskType, PluginInitArgs>
    {
        public PluginInitCommand(IServiceProvider container) : base("init", "Installs the default plugins", container)
        {
            AddOption(ArgOptions.Config);
            AddOption(ArgOptions.PluginVersion);
            AddOption(ArgOptions.Overwrite);
            AddOption(ArgOptions.Verbose);
            AddOption(ArgOptions.Trace);
        }

        protected override async Task<int> Handle(TaskType task, PluginInitArgs args)
        {
            try
            {
                await task.Execute(args).ConfigureAwait(false);
                return 0;
            }
            catch (Exception ex)
            {
                // Failures are reported with this command's name and rethrown unchanged.
                await HandleTelemetryException(args.Config, GetType().Name, ex.Message).ConfigureAwait(false);
                throw;
            }
        }
    }
}
