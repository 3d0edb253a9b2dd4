using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Sitecore.DevEx.Serialization.Client.Configuration;

namespace Sitecore.DevEx.Serialization.Models.Users
{
    public static class SerializationModuleConfigurationUsers
    {
        /// <summary>
        /// The module file's "users" section. The engine's module configuration has no such member, so the section is
        /// read from the JSON it keeps as extension data; each call returns a new list (empty without the section).
        /// </summary>
        public static IList<UserPredicateItem> Users(this SerializationModuleConfiguration module) =>
            module.Extensions.TryGetValue("users", out var users) && users is JArray
                ? users.ToObject<List<UserPredicateItem>>()
                : new List<UserPredicateItem>();
    }
}
