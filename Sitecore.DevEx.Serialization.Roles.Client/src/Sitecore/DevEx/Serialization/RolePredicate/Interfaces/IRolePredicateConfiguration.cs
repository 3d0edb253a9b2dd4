using Sitecore.DevEx.Serialization.CorePredicate.Interfaces;
using Sitecore.DevEx.Serialization.Models.Roles;

namespace Sitecore.DevEx.Serialization.RolePredicate.Interfaces
{
    /// <summary>
    /// The roles a module owns, and whether roles it no longer lists are removed.
    /// </summary>
    public interface IRolePredicateConfiguration : IEnumerablePredicate<RolePredicateItem>
    {
        bool RemoveOrphans { get; }

        bool Includes(IRoleData role);
    }
}
