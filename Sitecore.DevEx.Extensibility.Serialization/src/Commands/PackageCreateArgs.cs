/*
 * Argument model for package creation: it inherits PackageCreateTaskOptions and adds the Verbose
 * and Trace flags required by IVerbosityArgs.
 */
using System.Diagnostics.CodeAnalysis;
using RootArgsImpl = Sitecore.Devex.Client.Cli.Extensibility.Subcommands.IVerbosityArgs;
using TaskOptions = Sitecore.DevEx.Extensibility.Serialization.Tasks.PackageCreateTaskOptions;

namespace Sitecore.DevEx.Extensibility.Serialization.Commands
{
	[ExcludeFromCodeCoverage]
	public class PackageCreateArgs : TaskOptions, RootArgsImpl
	{
		public bool Verbose { get; set; }

		public bool Trace { get; set; }
	}
}
