/*
 * Bundles one role sync step: its operation type, the role data and its updated form, plus the
 * module configuration and predicate, the last three settable only inside the assembly.
 */
using Sitecore.DevEx.Serialization.Models.Roles;
using System;

namespace SYMENIA.VSIX.Models
{
    public class RoleSyncOperation
    {
        public RoleSyncOperationType Operation { get; set; }

        public IRoleData RoleData { get; set; }

        public IRoleData UpdatedRoleData { get; internal set; }

        public Sitecore.DevEx.Serialization.Client.Configuration.SerializationModuleConfiguration ModuleConfiguration { get; internal set; }

        public Sitecore.DevEx.Serialization.RolePredicate.Interfaces.IRolePredicateConfiguration Predicate { get; internal set; }
    }
}
