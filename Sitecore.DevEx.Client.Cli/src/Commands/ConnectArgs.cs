using RootArgsImpl = Sitecore.Devex.Client.Cli.Extensibility.Subcommands.IVerbosityArgs;
using TaskOptions = Sitecore.DevEx.Client.Tasks.ConnectTaskOptions;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    /// <summary>
    /// ConnectTask options plus the Verbose and Trace flags read through IVerbosityArgs.
    /// </summary>
    public class ConnectArgs : TaskOptions, RootArgsImpl
    {
        public bool Verbose { get; set; }

        public bool Trace { get; set; }
    }
}
