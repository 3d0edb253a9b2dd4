/*
 * A sendable record of a role change: the role, its parent and the kind of change, without paths
 * or console details.
 */
using Sitecore.DevEx.Serialization.Execution;
using Sitecore.DevEx.Serialization.Models.Roles;

namespace Sitecore.DevEx.Serialization.Roles.Client.Models
{
    public class Command : ISendable
    {
        public IRoleData RoleData { get; set; } 
        public IRoleData ParentRoleData { get; set; }
        public RoleCommands RoleCommandType { get; set; }
    }
}
