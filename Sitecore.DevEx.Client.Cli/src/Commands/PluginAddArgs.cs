using RootArgsImpl = Sitecore.Devex.Client.Cli.Extensibility.Subcommands.IVerbosityArgs;
using TaskOptions = Sitecore.Devex.Client.Cli.Extensibility.Tasks.AddPluginTaskOptions;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    /// <summary>
    /// AddPluginTask options plus the Verbose and Trace flags read through IVerbosityArgs.
    /// </summary>
    public class PluginAddArgs : TaskOptions, RootArgsImpl
    {
        public bool Verbose { get; set; }

        public bool Trace { get; set; }
    }
}
