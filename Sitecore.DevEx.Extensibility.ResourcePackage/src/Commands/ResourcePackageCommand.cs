/*
 * Wraps a System.CommandLine Command with a caller-chosen name and optional description, marked as
 * ISubcommand; it adds no options or handler.
 */
using System.CommandLine;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;

namespace Sitecore.DevEx.Extensibility.ResourcePackage.Commands
{
    public class ResourcePackageCommand : Command, ISubcommand
    {
        public ResourcePackageCommand(string name, string description = null) 
            : base(name, description)
        {
        }      
    }
}
