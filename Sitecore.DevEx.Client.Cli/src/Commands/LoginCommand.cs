/*
 * Defines the login subcommand, registering the largest option set of the commands here (fourteen,
 * from authority and client id and secret to Ref, Audience and AsDefault), and runs LoginTask with
 * the parsed LoginArgs.
 */
using System;
using System.Threading.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using TaskType = Sitecore.DevEx.Client.Tasks.LoginTask;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    public class LoginCommand : SubcommandBase<TaskType, LoginArgs>
    {
        public LoginCommand(IServiceProvider container) : base("login", "Logs in to an environment (device flow, or client credentials) and stores the tokens in .sitecore/user.json", container)
        {
            AddOption(ArgOptions.Config);
            AddOption(ArgOptions.EnvironmentName);
            AddOption(ArgOptions.Authority);
            AddOption(ArgOptions.ContentManagementHost);
            AddOption(ArgOptions.AllowWrite);
            AddOption(ArgOptions.ClientCredentials);
            AddOption(ArgOptions.ClientId);
            AddOption(ArgOptions.ClientSecret);
            AddOption(ArgOptions.Insecure);
            AddOption(ArgOptions.Ref);
            AddOption(ArgOptions.Audience);
            AddOption(ArgOptions.AsDefault);
            AddOption(ArgOptions.Verbose);
            AddOption(ArgOptions.Trace);
        }

        protected override async Task<int> Handle(TaskType task, LoginArgs args)
        {
            try
            {
                // Returns 0 only when LoginTask completes without throwing.
                await task.Execute(args).ConfigureAwait(false);
                return 0;
            }
            catch (Exception ex)
            {
                // Only the exception message goes to HandleTelemetryException, not the exception
                // object; the original is then rethrown.
                await HandleTelemetryException(args.Config, GetType().Name, ex.Message).ConfigureAwait(false);
                throw;
            }
        }
    }
}
