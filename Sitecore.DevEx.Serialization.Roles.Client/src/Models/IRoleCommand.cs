/*
 * A sendable role command that also carries command details and path strings.
 */
namespace Sitecore.DevEx.Serialization.Roles.Client.Models
{
    public interface IRoleCommand : ISendable
    {
        CommandDetails Details { get; }

        string RolePath { get; set; }

        string ParentRolePath { get; set; }
    }
}
