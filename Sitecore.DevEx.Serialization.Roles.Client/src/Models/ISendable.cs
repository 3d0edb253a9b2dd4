/*
 * The role, parent role and command type each role command carries, which the store sends to the
 * server.
 */
using Sitecore.DevEx.Serialization.Execution;
using Sitecore.DevEx.Serialization.Models.Roles;

namespace Sitecore.DevEx.Serialization.Roles.Client.Models
{
    public interface ISendable
    {
        IRoleData RoleData { get; set; }

        IRoleData ParentRoleData { get; set; }

        RoleCommands RoleCommandType { get; }
    }
}
