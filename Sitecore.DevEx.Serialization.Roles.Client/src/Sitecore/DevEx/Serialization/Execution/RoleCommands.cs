namespace Sitecore.DevEx.Serialization.Execution
{
    /// <summary>
    /// The kind of change a role command asks the server for (sent as roleCommandType).
    /// </summary>
    public enum RoleCommands
    {
        CreateRole,
        UpdateRole,
        RemoveRole,
        AssignRole,
        UnassignRole
    }
}
