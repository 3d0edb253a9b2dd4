/*
 * Registers the "info" subcommand with include, exclude, config, verbose and trace options. Each
 * invocation runs InfoTask with the bound InfoArgs. Exit code 0 is returned when the task
 * completes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using Sitecore.DevEx.Extensibility.Serialization.Tasks;
using TaskType = Sitecore.DevEx.Extensibility.Serialization.Tasks.InfoTask;

namespace Sitecore.DevEx.Extensibility.Serialization.Commands
{
	[ExcludeFromCodeCoverage]
	public class InfoCommand : SubcommandBase<TaskType, InfoArgs>
	{
		public InfoCommand(IServiceProvider container) : base("info", "Shows serialization configuration information", container)
		{
			AddOption(ArgOptions.Include);
			AddOption(ArgOptions.Exclude);
			AddOption(ArgOptions.Config);
			AddOption(ArgOptions.Verbose);
			AddOption(ArgOptions.Trace);
		}

		protected override async Task<int> Handle(TaskType task, InfoArgs args)
		{
			try
			{
				await task.Execute(args).ConfigureAwait(false);
				return 0;
			}
			catch (Exception ex)
			{
				// On failure, the config path, command type name and message are passed to the
				// base telemetry handler, and the bare throw then rethrows the original exception.
				await HandleTelemetryException(args.Config, GetType().Name, ex.Message).ConfigureAwait(false);
				throw;
			}
		}
	}
}
