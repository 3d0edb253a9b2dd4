/*
 * Registers the "install" subcommand. Its options cover the package, the authority and content
 * management host, client credentials, environment name, what-if, include and exclude filters,
 * config, verbosity and publish. Each invocation runs PackageInstallTask with the bound
 * PackageInstallArgs. Exit code 0 is returned when the task completes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using Sitecore.DevEx.Extensibility.Serialization.Tasks;
using TaskType = Sitecore.DevEx.Extensibility.Serialization.Tasks.PackageInstallTask;

namespace Sitecore.DevEx.Extensibility.Serialization.Commands
{
	[ExcludeFromCodeCoverage]
	public class PackageInstallCommand : SubcommandBase<TaskType, PackageInstallArgs>
	{
		public PackageInstallCommand(IServiceProvider container) : base("install", "Install an existing item package to Sitecore", container)
		{
			AddOption(ArgOptions.Package);
			AddOption(ArgOptions.Authority);
			AddOption(ArgOptions.ContentManagementHost);
			AddOption(ArgOptions.ClientId);
			AddOption(ArgOptions.ClientSecret);
			AddOption(ArgOptions.EnvironmentName);
			AddOption(ArgOptions.WhatIf);
			AddOption(ArgOptions.Include);
			AddOption(ArgOptions.Exclude);
			AddOption(ArgOptions.Config);
			AddOption(ArgOptions.Verbose);
			AddOption(ArgOptions.Trace);
			AddOption(ArgOptions.Publish);
		}

		protected override async Task<int> Handle(TaskType task, PackageInstallArgs args)
		{
			try
			{
				await task.Execute(args).ConfigureAwait(false);
				return 0;
			}
			catch (Exception ex)
			{
				// Before the exception propagates, the base telemetry handler receives the config
				// path, this command's type name and the exception message. The bare throw then
				// keeps the original stack trace.
				await HandleTelemetryException(args.Config, GetType().Name, ex.Message).ConfigureAwait(false);
				throw;
			}
		}
	}
}
