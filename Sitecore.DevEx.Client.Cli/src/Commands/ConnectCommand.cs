/*
 * Defines the connect subcommand: the constructor registers its options, and Handle runs
 * ConnectTask with the parsed ConnectArgs, returning exit code 0 on success.
 */
using System;
using System.Threading.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using TaskType = Sitecore.DevEx.Client.Tasks.ConnectTask;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    public class ConnectCommand : SubcommandBase<TaskType, ConnectArgs>
    {
        public ConnectCommand(IServiceProvider container) : base("connect", "Adds an environment that uses the authority and credentials of another (--ref)", container)
        {
            AddOption(ArgOptions.Config);
            AddOption(ArgOptions.EnvironmentName);
            AddOption(ArgOptions.ContentManagementHost);
            AddOption(ArgOptions.Ref);
            AddOption(ArgOptions.AllowWrite);
            AddOption(ArgOptions.Verbose);
            AddOption(ArgOptions.Trace);
        }

        protected override async Task<int> Handle(TaskType task, ConnectArgs args)
        {
            try
            {
                await task.Execute(args).ConfigureAwait(false);
                return 0;
            }
            catch (Exception ex)
            {
                // The failure is reported through HandleTelemetryException with the config path,
                // this type's name and the message, then rethrown with throw; so the caller sees
                // the original exception and stack; if the report itself throws, that exception
                // replaces the original.
                await HandleTelemetryException(args.Config, GetType().Name, ex.Message).ConfigureAwait(false);
                throw;
            }
        }
    }
}
