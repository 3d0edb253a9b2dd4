/*
 * Registers the "diff" subcommand with its source and destination endpoints, include and exclude
 * filters, path, databases, push, config and verbosity options. Each invocation runs DiffTask with
 * the bound DiffArgs. Handle returns exit code 0 once the task completes. Any exception is passed
 * to telemetry and then rethrown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using Sitecore.DevEx.Extensibility.Serialization.Tasks;
using TaskType = Sitecore.DevEx.Extensibility.Serialization.Tasks.DiffTask;

namespace Sitecore.DevEx.Extensibility.Serialization.Commands
{
	[ExcludeFromCodeCoverage]
	public class DiffCommand : SubcommandBase<TaskType, DiffArgs>
	{
		public DiffCommand(IServiceProvider container) : base("diff", "Compares two Sitecore instances", container)
		{
			AddOption(ArgOptions.SourceEndpointName);
			AddOption(ArgOptions.DestinationEndpointName);
			AddOption(ArgOptions.Include);
			AddOption(ArgOptions.Exclude);
			AddOption(ArgOptions.DiffPath);
			AddOption(ArgOptions.DiffSourceDatabase);
			AddOption(ArgOptions.DiffDestinationDatabase);
			AddOption(ArgOptions.Push);
			AddOption(ArgOptions.Config);
			AddOption(ArgOptions.Verbose);
			AddOption(ArgOptions.Trace);
		}

		protected override async Task<int> Handle(TaskType task, DiffArgs args)
		{
			try
			{
				await task.Execute(args).ConfigureAwait(false);
				return 0;
			}
			catch (Exception ex)
			{
				// The config path, this command's type name and the exception message go to the
				// base class's telemetry handler before the failure propagates.
				await HandleTelemetryException(args.Config, GetType().Name, ex.Message).ConfigureAwait(false);
				// A bare throw keeps the original exception and its stack trace for the caller.
				throw;
			}
		}

	}
}
