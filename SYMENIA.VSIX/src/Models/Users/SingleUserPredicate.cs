/*
 * Restricts user serialization to exactly one user, given as domain\name. The constructor rejects
 * names without a backslash. Predicates turns the stored name into one domain and pattern item,
 * and Includes accepts a user only when both parts equal that item's parts, ignoring case.
 * RemoveOrphans is always true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Sitecore.DevEx.Serialization.Models.Users;
using Sitecore.DevEx.Serialization.UserPredicate.Interfaces;

namespace SYMENIA.VSIX.Models.Users
{
    internal class SingleUserPredicate : IUserPredicateConfiguration
    {
        private readonly string _userName;

        public bool RemoveOrphans => true;

        public IEnumerable<UserPredicateItem> Predicates
        {
            get
            {
                // Parts after the second are dropped; for example extranet\a\b gives domain
                // extranet and pattern a.
                var domainArray = _userName.Split('\\');

                yield return new UserPredicateItem
                {
                    Domain = domainArray[0],
                    Pattern = domainArray[1]
                };
            }
        }

        public SingleUserPredicate(string userName)
        {
            if (!userName.Contains("\\"))
            {
                throw new InvalidOperationException("Invalid user name");
            }

            _userName = userName;
        }

        public bool Includes(IFilterable user)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // When the name has no backslash, the whole user name serves as both domain and name.
            var split = user.UserName.Split('\\');
            var domain = split.First();
            var name = split.Last();

            // Domain and name must each match exactly ignoring case.
            return Predicates.Any(
                predicate =>
                    domain.Equals(predicate.Domain, StringComparison.OrdinalIgnoreCase)
                    && name.Equals(predicate.Pattern, StringComparison.OrdinalIgnoreCase)
            );
        }

    }
}
