/*
 * Combines the Unicorn package task options, including Path, with verbose and trace flags, so the
 * unicorn subcommand receives one argument object.
 */
using Sitecore.DevEx.Extensibility.ResourcePackage.Tasks;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;

namespace Sitecore.DevEx.Extensibility.ResourcePackage.Commands
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class UnicornPackageCreateArgs : UnicornPackageCreateTaskOption, IVerbosityArgs
    {
        public bool Verbose { get; set; }
        public bool Trace { get; set; }
    }
}
