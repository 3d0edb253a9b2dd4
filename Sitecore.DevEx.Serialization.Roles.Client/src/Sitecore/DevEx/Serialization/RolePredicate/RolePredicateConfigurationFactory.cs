/*
 * Builds a RolePredicateConfiguration, which copies the items into a list; a null item list makes
 * that constructor throw ArgumentNullException.
 */
using System.Collections.Generic;
using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.RolePredicate.Interfaces;

namespace Sitecore.DevEx.Serialization.RolePredicate
{
    public class RolePredicateConfigurationFactory : IRolePredicateConfigurationFactory
    {
        public IRolePredicateConfiguration GetPredicateConfiguration(IEnumerable<RolePredicateItem> predicates, bool removeOrphans) =>
            new RolePredicateConfiguration(predicates, removeOrphans);
    }
}
