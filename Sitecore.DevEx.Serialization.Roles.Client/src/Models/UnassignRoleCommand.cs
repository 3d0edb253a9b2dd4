/*
 * Describes removing a role's assignment to another role. Like the assign command, it holds data
 * and a message only and has no processing step.
 */
using System;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Execution;
using Sitecore.DevEx.Serialization.Models.Roles;

namespace Sitecore.DevEx.Serialization.Roles.Client.Models
{
    public class UnassignRoleCommand : IRoleCommand
    {
        public IRoleData RoleData { get; set; }
        public IRoleData ParentRoleData { get; set; }
        /// <summary>
        /// Both RoleData and ParentRoleData must be set before Details is read.
        /// </summary>
        public CommandDetails Details => new CommandDetails { Message = $"[roles] [D] Role {RoleData.RoleName} is unassigned from {ParentRoleData.RoleName}", Color = ConsoleColor.Yellow };
        public string RolePath { get; set; }
        public string ParentRolePath { get; set; }
        public RoleCommands RoleCommandType => RoleCommands.UnassignRole;
    }
}
