using RootArgsImpl = Sitecore.Devex.Client.Cli.Extensibility.Subcommands.IVerbosityArgs;
using TaskOptions = Sitecore.Devex.Client.Cli.Extensibility.Tasks.ListOfPluginsTaskOptions;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    /// <summary>
    /// ListOfPluginsTask options plus the Verbose and Trace flags read through IVerbosityArgs.
    /// </summary>
    public class PluginListArgs : TaskOptions, RootArgsImpl
    {
        public bool Verbose { get; set; }

        public bool Trace { get; set; }
    }
}
