/*
 * Combines the package-creation task options with verbose and trace flags, so the create
 * subcommand gets its task options and verbosity flags in one object.
 */
using Sitecore.DevEx.Extensibility.ResourcePackage.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;

namespace Sitecore.DevEx.Extensibility.ResourcePackage.Commands
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class PackageCreateArgs : PackageCreateTaskOptions, IVerbosityArgs
    {
        public bool Verbose { get; set; }
        public bool Trace { get; set; }
    }
}
