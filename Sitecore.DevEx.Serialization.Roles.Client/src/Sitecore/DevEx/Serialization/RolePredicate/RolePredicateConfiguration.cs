using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.RolePredicate.Interfaces;

namespace Sitecore.DevEx.Serialization.RolePredicate
{
    public class RolePredicateConfiguration : IRolePredicateConfiguration
    {
        public RolePredicateConfiguration(IEnumerable<RolePredicateItem> predicates, bool removeOrphans)
        {
            Predicates = (predicates ?? throw new ArgumentNullException(nameof(predicates))).ToList();
            RemoveOrphans = removeOrphans;
        }

        public bool RemoveOrphans { get; }

        public IEnumerable<RolePredicateItem> Predicates { get; }

        /// <summary>
        /// The domain (before the backslash) must equal a predicate's domain ignoring case, and the
        /// name (after the last backslash) must match that predicate's pattern as a regular
        /// expression, ignoring case.
        /// </summary>
        public bool Includes(IRoleData role)
        {
            if (role?.RoleName == null)
            {
                throw new ArgumentNullException(nameof(role));
            }

            var split = role.RoleName.Split('\\');
            return Predicates.Any(p => split.First().Equals(p.Domain, StringComparison.OrdinalIgnoreCase)
                                       && Regex.IsMatch(split.Last(), p.Pattern, RegexOptions.IgnoreCase));
        }
    }
}
