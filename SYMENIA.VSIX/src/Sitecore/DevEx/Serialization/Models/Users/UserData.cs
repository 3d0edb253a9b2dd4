using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Sitecore.DevEx.Serialization.Models.Roles;

namespace Sitecore.DevEx.Serialization.Models.Users
{
    /// <summary>
    /// What a user predicate matches on: "domain\name".
    /// </summary>
    public interface IFilterable
    {
        string UserName { get; }
    }

    /// <summary>
    /// A security user: its account fields, the roles it is in and its custom profile properties.
    /// </summary>
    public interface IUserData : IFilterable
    {
        string Comment { get; }

        string Email { get; }

        bool IsApproved { get; }

        List<string> Roles { get; }

        IEnumerable<string> RoleNames { get; }

        List<UserProfileProperty> ProfileProperties { get; }
    }

    public class UserProfileProperty
    {
        public string Name { get; set; }

        public string Content { get; set; }

        public override bool Equals(object obj) => obj is UserProfileProperty other
            && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) && Content == other.Content;

        public override int GetHashCode() => Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
    }

    public class SerializedUserData : IUserData
    {
        public string UserName { get; set; }

        public string Comment { get; set; }

        public string Email { get; set; }

        public bool IsApproved { get; set; }

        public List<string> Roles { get; set; } = new List<string>();

        [JsonIgnore]
        public IEnumerable<string> RoleNames => Roles ?? Enumerable.Empty<string>();

        public List<UserProfileProperty> ProfileProperties { get; set; } = new List<UserProfileProperty>();

        /// <summary>
        /// Equal when the name (ignoring case), the account fields, the roles (ignoring case and order) and the
        /// profile properties (ignoring order) match.
        /// </summary>
        public override bool Equals(object obj) => obj is IUserData other
            && string.Equals(UserName, other.UserName, StringComparison.OrdinalIgnoreCase)
            && Comment == other.Comment && Email == other.Email && IsApproved == other.IsApproved
            && new HashSet<string>(RoleNames, StringComparer.OrdinalIgnoreCase).SetEquals(other.RoleNames)
            && new HashSet<UserProfileProperty>(ProfileProperties ?? new List<UserProfileProperty>())
                .SetEquals(other.ProfileProperties ?? new List<UserProfileProperty>());

        public override int GetHashCode() => UserName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(UserName);

        public override string ToString() => UserName;
    }

    /// <summary>
    /// A module's "users" entry: a domain and a pattern (a regular expression over the user name after the backslash).
    /// </summary>
    public class UserPredicateItem : IPredicateItem
    {
        [JsonProperty("domain")]
        public string Domain { get; set; }

        [JsonProperty("pattern")]
        public string Pattern { get; set; }

        /// <summary>
        /// The module file that declared the predicate.
        /// </summary>
        [JsonIgnore]
        public string ModuleSourceIdentifier { get; set; }

        public override bool Equals(object obj) => obj is UserPredicateItem other && string.Equals(ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());

        public override string ToString() => Domain + "\\" + Pattern;
    }
}
