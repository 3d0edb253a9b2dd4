/*
 * Registers the "create" subcommand with output, overwrite, include, exclude, config and verbosity
 * options. Each invocation runs PackageCreateTask with the bound PackageCreateArgs. Exit code 0 is
 * returned when the task completes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using Sitecore.DevEx.Extensibility.Serialization.Tasks;
using TaskType = Sitecore.DevEx.Extensibility.Serialization.Tasks.PackageCreateTask;

namespace Sitecore.DevEx.Extensibility.Serialization.Commands
{
	[ExcludeFromCodeCoverage]
	public class PackageCreateCommand : SubcommandBase<TaskType, PackageCreateArgs>
	{
		public PackageCreateCommand(IServiceProvider container) : base("create", "Creates a new serialized item package", container)
		{
			AddOption(ArgOptions.Output);
			AddOption(ArgOptions.Overwrite);
			AddOption(ArgOptions.Include);
			AddOption(ArgOptions.Exclude);
			AddOption(ArgOptions.Config);
			AddOption(ArgOptions.Verbose);
			AddOption(ArgOptions.Trace);
		}

		protected override async Task<int> Handle(TaskType task, PackageCreateArgs args)
		{
			try
			{
				await task.Execute(args).ConfigureAwait(false);
				return 0;
			}
			catch (Exception ex)
			{
				// Any failure is first passed to the base telemetry handler with the config path,
				// command type name and message, then rethrown unchanged so the caller still sees
				// it.
				await HandleTelemetryException(args.Config, GetType().Name, ex.Message).ConfigureAwait(false);
				throw;
			}
		}
	}
}
