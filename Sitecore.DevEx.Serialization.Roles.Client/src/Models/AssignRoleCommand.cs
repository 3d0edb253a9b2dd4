/*
 * Describes assigning one role to another. It carries role data and a console message but does not
 * implement ICommandExecutable, so it has no processing step of its own.
 */
using System;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Execution;
using Sitecore.DevEx.Serialization.Models.Roles;

namespace Sitecore.DevEx.Serialization.Roles.Client.Models
{
    public class AssignRoleCommand : IRoleCommand
    {
        public IRoleData RoleData { get; set; }
        public IRoleData ParentRoleData { get; set; }
        /// <summary>
        /// Reads both ParentRoleData and RoleData, so both must be set before Details is shown.
        /// </summary>
        public CommandDetails Details => new CommandDetails { Message = $"[roles] [A] Role {ParentRoleData.RoleName} is assigned to {RoleData.RoleName}", Color = ConsoleColor.Green };
        public string RolePath { get; set; }
        public string ParentRolePath { get; set; }
        public RoleCommands RoleCommandType => RoleCommands.AssignRole;
    }
}
