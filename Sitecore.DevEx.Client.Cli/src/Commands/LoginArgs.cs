using RootArgsImpl = Sitecore.Devex.Client.Cli.Extensibility.Subcommands.IVerbosityArgs;
using TaskOptions = Sitecore.DevEx.Client.Tasks.LoginTaskOptions;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    /// <summary>
    /// LoginTask options plus the Verbose and Trace flags read through IVerbosityArgs.
    /// </summary>
    public class LoginArgs : TaskOptions, RootArgsImpl
    {
        public bool Verbose { get; set; }

        public bool Trace { get; set; }
    }
}
