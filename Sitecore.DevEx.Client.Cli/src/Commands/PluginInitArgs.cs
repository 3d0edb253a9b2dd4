using RootArgsImpl = Sitecore.Devex.Client.Cli.Extensibility.Subcommands.IVerbosityArgs;
using TaskOptions = Sitecore.Devex.Client.Cli.Extensibility.Tasks.PluginInitTaskOptions;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    /// <summary>
    /// PluginInitTask options plus the Verbose and Trace flags read through IVerbosityArgs.
    /// </summary>
    public class PluginInitArgs : TaskOptions, RootArgsImpl
    {
        public bool Verbose { get; set; }

        public bool Trace { get; set; }
    }
}
