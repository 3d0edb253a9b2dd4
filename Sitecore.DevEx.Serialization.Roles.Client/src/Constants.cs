/*
 * Holds a shared suffix string for role folders used across the roles client.
 */
namespace Sitecore.DevEx.Serialization.Roles.Client
{
    public static class Constants
    {
        public const string RolesFolderSuffix = "_roles";
    }
}
