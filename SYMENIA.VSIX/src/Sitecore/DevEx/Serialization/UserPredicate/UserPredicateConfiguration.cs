using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Sitecore.DevEx.Serialization.CorePredicate.Interfaces;
using Sitecore.DevEx.Serialization.Models.Users;
using Sitecore.DevEx.Serialization.UserPredicate.Interfaces;

namespace Sitecore.DevEx.Serialization.UserPredicate.Interfaces
{
    /// <summary>
    /// The users a module owns, and whether users it no longer lists are removed.
    /// </summary>
    public interface IUserPredicateConfiguration : IEnumerablePredicate<UserPredicateItem>
    {
        bool RemoveOrphans { get; }

        bool Includes(IFilterable user);
    }

    public interface IUserPredicateConfigurationFactory
    {
        IUserPredicateConfiguration GetPredicateConfiguration(IEnumerable<UserPredicateItem> predicates, bool removeOrphans);
    }
}

namespace Sitecore.DevEx.Serialization.UserPredicate
{
    public class UserPredicateConfiguration : IUserPredicateConfiguration
    {
        public UserPredicateConfiguration(IEnumerable<UserPredicateItem> predicates, bool removeOrphans)
        {
            Predicates = (predicates ?? throw new ArgumentNullException(nameof(predicates))).ToList();
            RemoveOrphans = removeOrphans;
        }

        public bool RemoveOrphans { get; }

        public IEnumerable<UserPredicateItem> Predicates { get; }

        /// <summary>
        /// The domain (before the backslash) must equal a predicate's domain ignoring case, and the name (after the
        /// last backslash) must match that predicate's pattern, ignoring case.
        /// </summary>
        public bool Includes(IFilterable user)
        {
            if (user?.UserName == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            var split = user.UserName.Split('\\');
            return Predicates.Any(p => split.First().Equals(p.Domain, StringComparison.OrdinalIgnoreCase)
                                       && Regex.IsMatch(split.Last(), p.Pattern, RegexOptions.IgnoreCase));
        }
    }

    public class UserPredicateConfigurationFactory : IUserPredicateConfigurationFactory
    {
        public IUserPredicateConfiguration GetPredicateConfiguration(IEnumerable<UserPredicateItem> predicates, bool removeOrphans) =>
            new UserPredicateConfiguration(predicates, removeOrphans);
    }
}
