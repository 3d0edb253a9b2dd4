/*
 * Restricts role serialization to exactly one role, given as domain\name. The constructor rejects
 * names without a backslash. Predicates splits the stored name into a single domain and pattern
 * item, and Includes checks a role against that item, comparing the domain and the name while
 * ignoring case. RemoveOrphans is always true.
 */
using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.RolePredicate.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;


namespace SYMENIA.VSIX.Models
{
    internal class SingleRolePredicate : IRolePredicateConfiguration
    {
        private readonly string _roleName;

        public bool RemoveOrphans => true;

        public IEnumerable<RolePredicateItem> Predicates
        {
            get
            {
                // Only the first two parts are used; for example sitecore\a\b yields domain
                // sitecore and pattern a.
                var domainArray = _roleName.Split('\\');

                yield return new RolePredicateItem
                {
                    Domain = domainArray[0],
                    Pattern = domainArray[1]
                };
            }
        }

        public SingleRolePredicate(string roleName)
        {
            if (!roleName.Contains("\\"))
            {
                throw new InvalidOperationException("Invalid role name");
            }

            _roleName = roleName;
        }


        public bool Includes(IRoleData role)
        {
            if (role == null)
            {
                throw new ArgumentNullException(nameof(role));
            }

            // Only the first and last parts are compared, so a role name without a backslash uses
            // its whole text as both domain and name.
            var split = role.RoleName.Split('\\');
            var domain = split.First();
            var roleName = split.Last();

            // Domain must match exactly ignoring case; the name must match the whole pattern
            // literally, ignoring case.
            return Predicates.Any(
                rolePredicateItem => domain.Equals(rolePredicateItem.Domain, StringComparison.OrdinalIgnoreCase)
                                     && Regex.IsMatch(roleName, "^" + Regex.Escape(rolePredicateItem.Pattern) + "$", RegexOptions.IgnoreCase | RegexOptions.Compiled));
        }

    }
}
