/*
 * Defines the init subcommand, which takes a root directory instead of a config path and runs
 * InitTask with it.
 */
using System;
using System.Threading.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using TaskType = Sitecore.DevEx.Client.Tasks.Init.InitTask;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    public class InitCommand : SubcommandBase<TaskType, InitArgs>
    {
        public InitCommand(IServiceProvider container) : base("init", "Initializes a project folder: sitecore.json, .sitecore schemas, .gitignore, .vscode settings", container)
        {
            AddOption(ArgOptions.RootDirectory);
            AddOption(ArgOptions.Verbose);
            AddOption(ArgOptions.Trace);
        }

        protected override async Task<int> Handle(TaskType task, InitArgs args)
        {
            // Unlike the other handlers here there is no catch, so a failure skips
            // HandleTelemetryException and leaves Handle as it is.
            await task.Execute(args).ConfigureAwait(false);
            return 0;
        }
    }
}
