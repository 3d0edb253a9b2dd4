/*
 * A planned role creation that writes the role to a serialized file on disk when processed, and
 * supplies a green console line announcing it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Execution;
using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.Roles.Client.Services;

namespace Sitecore.DevEx.Serialization.Roles.Client.Models
{
    public class AddRoleCommand : IRoleCommand, ICommandExecutable
    {
        public IRoleData RoleData { get; set; }
        public IRoleData ParentRoleData { get; set; }
        public CommandDetails Details => new CommandDetails { Message = $"[roles] [A] Role {RoleData.RoleName}", Color = ConsoleColor.Green };
        public string RolePath { get; set; }
        public string ParentRolePath { get; set; }
        public RoleCommands RoleCommandType => RoleCommands.CreateRole;

        public async Task ProcessAsync(IRoleSerializationFormatter formatter, ILogger logger)
        {
            // Creates the parent folder first, and does nothing if it already exists, so opening
            // the role file below does not fail on a missing directory.
            Directory.CreateDirectory(this.ParentRolePath);
            // FileMode.Create truncates any existing file at RolePath, and FileShare.None keeps
            // other handles out until the formatter finishes and the stream is disposed.
            using var writer = File.Open(this.RolePath, FileMode.Create, FileAccess.Write, FileShare.None);
            await formatter.WriteSerializedRole(this.RoleData, writer);
        }
    }
}
