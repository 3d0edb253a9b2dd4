/*
 * Turns a list of role predicate items and the remove-orphans choice into one role predicate
 * configuration.
 */
using System.Collections.Generic;
using Sitecore.DevEx.Serialization.Models.Roles;

namespace Sitecore.DevEx.Serialization.RolePredicate.Interfaces
{
    public interface IRolePredicateConfigurationFactory
    {
        IRolePredicateConfiguration GetPredicateConfiguration(IEnumerable<RolePredicateItem> predicates, bool removeOrphans);
    }
}
