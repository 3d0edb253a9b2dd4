/*
 * Registers the "explain" subcommand with path, database, config and verbose options. Each
 * invocation runs ExplainTask with the bound ExplainArgs. Exit code 0 is returned when the task
 * completes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using Sitecore.DevEx.Extensibility.Serialization.Tasks;
using TaskType = Sitecore.DevEx.Extensibility.Serialization.Tasks.ExplainTask;

namespace Sitecore.DevEx.Extensibility.Serialization.Commands
{
	[ExcludeFromCodeCoverage]
	public class ExplainCommand : SubcommandBase<TaskType, ExplainArgs>
	{
		public ExplainCommand(IServiceProvider container) : base("explain", "Explains whether an item path is included and why", container)
		{
			AddOption(ArgOptions.Path);
			AddOption(ArgOptions.Database);
			AddOption(ArgOptions.Config);
			AddOption(ArgOptions.Verbose);
		}

		protected override async Task<int> Handle(TaskType task, ExplainArgs args)
		{
			try
			{
				await task.Execute(args).ConfigureAwait(false);
				return 0;
			}
			catch (Exception ex)
			{
				// On failure, the config path, command type name and message go to the base
				// telemetry handler, and the bare throw then rethrows the same exception with its
				// stack trace.
				await HandleTelemetryException(args.Config, GetType().Name, ex.Message).ConfigureAwait(false);
				throw;
			}
		}
	}
}
