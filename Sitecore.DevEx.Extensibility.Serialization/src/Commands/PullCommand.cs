/*
 * Defines the "pull" subcommand as a SyncCommandBase fixed to SyncDirection.Pull, adding no
 * options of its own.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Extensibility.Serialization.Commands
{
	[ExcludeFromCodeCoverage]
	public class PullCommand : SyncCommandBase
	{
		public PullCommand(IServiceProvider container) : base("pull", "Pulls serialized items from Sitecore to disk", SyncDirection.Pull, container)
		{
		}
	}
}
