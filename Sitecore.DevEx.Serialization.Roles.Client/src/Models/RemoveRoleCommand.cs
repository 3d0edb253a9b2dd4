/*
 * A planned role deletion that removes the serialized file named by SerializedItemIdToRemove when
 * processed, and supplies a yellow console line announcing it.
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
    public class RemoveRoleCommand : IRoleCommand, ICommandExecutable
    {
        public IRoleData RoleData { get; set; }
        public IRoleData ParentRoleData { get; set; }
        public string SerializedItemIdToRemove { get; set; }
        public CommandDetails Details => new CommandDetails { Message = $"[roles] [D] Role {RoleData.RoleName}", Color = ConsoleColor.Yellow };
        public string RolePath { get; set; }
        public string ParentRolePath { get; set; }
        public RoleCommands RoleCommandType => RoleCommands.RemoveRole;

        public Task ProcessAsync(IRoleSerializationFormatter formatter, ILogger logger)
        {
            // The value is treated as a file path. File.Delete does nothing if the file is already
            // gone, but throws if the value is null or its directory is missing.
            File.Delete(this.SerializedItemIdToRemove);
            return Task.CompletedTask;
        }
    }
}
