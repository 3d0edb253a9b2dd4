using RootArgsImpl = Sitecore.Devex.Client.Cli.Extensibility.Subcommands.IVerbosityArgs;
using TaskOptions = Sitecore.DevEx.Client.Tasks.Init.InitTaskOptions;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    /// <summary>
    /// InitTask options plus the Verbose and Trace flags read through IVerbosityArgs.
    /// </summary>
    public class InitArgs : TaskOptions, RootArgsImpl
    {
        public bool Verbose { get; set; }

        public bool Trace { get; set; }
    }
}
