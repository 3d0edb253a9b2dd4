/*
 * A System.CommandLine Command that also implements ISubcommand, built from a name and an optional
 * description.
 */
using System.CommandLine;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;

namespace Sitecore.DevEx.Extensibility.Serialization.Commands
{
	public class SerializationCommand : Command, ISubcommand
	{
		public SerializationCommand(string name, string description = null) : base(name, description)
		{
		}
	}
}
