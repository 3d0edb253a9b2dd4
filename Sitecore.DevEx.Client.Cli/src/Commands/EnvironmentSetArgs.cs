using RootArgsImpl = Sitecore.Devex.Client.Cli.Extensibility.Subcommands.IVerbosityArgs;
using TaskOptions = Sitecore.DevEx.Client.Tasks.Environment.SetEnvironmentTaskOptions;

namespace Sitecore.DevEx.Client.Cli.Commands
{
    /// <summary>
    /// SetEnvironmentTask options plus the Verbose and Trace flags read through IVerbosityArgs.
    /// </summary>
    public class EnvironmentSetArgs : TaskOptions, RootArgsImpl
    {
        public bool Verbose { get; set; }

        public bool Trace { get; set; }
    }
}
