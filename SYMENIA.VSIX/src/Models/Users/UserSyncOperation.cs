/*
 * Describes one user sync step: the operation kind and the user data, plus the updated user data,
 * module configuration and predicate, which can be set only from inside this assembly.
 */
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Models.Users;
using Sitecore.DevEx.Serialization.UserPredicate.Interfaces;
using SYMENIA.VSIX.Models.Users;


namespace SYMENIA.VSIX.Models.Users
{
    public class UserSyncOperation
    {
        public UserSyncOperationType Operation { get; set; }

        public IUserData UserData { get; set; }

        public IUserData UpdatedUserData { get; internal set; }

        public SerializationModuleConfiguration ModuleConfiguration { get; internal set; }

        public IUserPredicateConfiguration Predicate { get; internal set; }
    }
}
