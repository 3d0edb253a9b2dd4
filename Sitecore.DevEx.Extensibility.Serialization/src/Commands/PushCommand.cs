/*
 * Defines the "push" subcommand as a SyncCommandBase fixed to SyncDirection.Push.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Extensibility.Serialization.Commands
{
	[ExcludeFromCodeCoverage]
	public class PushCommand : SyncCommandBase
	{
		public PushCommand(IServiceProvider container) : base("push", "Pushes serialized items from disk into Sitecore", SyncDirection.Push, container)
		{
			// Publish and Targets are registered on top of whatever SyncCommandBase adds, so only
			// push exposes them.
			AddOption(ArgOptions.Publish);
			AddOption(ArgOptions.Targets);
		}
	}
}
