/*
 * Argument model for the diff subcommand: it inherits DiffTaskOptions and adds the Verbose and
 * Trace flags required by IVerbosityArgs.
 */
using System.Diagnostics.CodeAnalysis;
using RootArgsImpl = Sitecore.Devex.Client.Cli.Extensibility.Subcommands.IVerbosityArgs;
using TaskOptions = Sitecore.DevEx.Extensibility.Serialization.Tasks.DiffTaskOptions;

namespace Sitecore.DevEx.Extensibility.Serialization.Commands
{
	[ExcludeFromCodeCoverage]
	public class DiffArgs : TaskOptions, RootArgsImpl
	{
		public bool Verbose { get; set; }

		public bool Trace { get; set; }
	}
}
