/*
 * Names four kinds of role sync change: add, update, remove, assign.
 */
namespace Sitecore.DevEx.Serialization.Roles.Client.Enums
{
    public enum SyncRoleCommandType
    {
        Add,
        Update,
        Remove,
        Assign
    }
}
