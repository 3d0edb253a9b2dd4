using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Package;
using Sitecore.DevEx.Serialization.Roles.Client.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Serialization.Roles.Client.Services
{
    /// <summary>
    /// Works out role changes for each module and applies them, either between the serialized
    /// content and an endpoint or through an item package.
    /// </summary>
    public interface IRolesService
    {
        /// <summary>
        /// Computes and commits the role changes for the direction (Push: files to server; Pull:
        /// server to files) and returns the number of commands applied.
        /// </summary>
        Task<int> SyncRoles(RootConfiguration rootConfiguration, SerializationModuleConfigurationCollection moduleConfigurationCollection, EnvironmentConfiguration endpoint, SyncDirection syncDirection);

        /// <summary>
        /// Computes results per sync direction; it sends nothing.
        /// </summary>
        Task<IEnumerable<SyncRoleResult>> SyncRolesAsync(RootConfiguration rootConfiguration, SerializationModuleConfigurationCollection moduleConfigurationCollection, EnvironmentConfiguration endpoint, SyncDirection syncDirection);

        /// <summary>
        /// Applies results from SyncRolesAsync; pass the same configuration and direction used to
        /// compute them.
        /// </summary>
        Task<int> CommitRoleSynchronizationAsync(
            RootConfiguration rootConfiguration,
            SerializationModuleConfigurationCollection moduleConfigurationCollection,
            EnvironmentConfiguration endpoint,
            SyncDirection syncDirection,
            IEnumerable<SyncRoleResult> syncedRolesResults);

        /// <summary>
        /// Syncs roles against an item package and commits them, returning the number of commands
        /// applied. Write needs no endpoint; Unpack needs one.
        /// </summary>
        Task<int> SyncRolesWithItemPackageAsync(
            RootConfiguration rootConfiguration,
            SerializationModuleConfigurationCollection moduleConfigurationCollection,
            IItemPackage itemPackage,
            PackageMode packageMode,
            EnvironmentConfiguration endpoint = null);

        /// <summary>
        /// Commits results planned against an item package; pass the same package and
        /// mode.
        /// </summary>
        Task<int> CommitRoleSynchronizationAsync(
            RootConfiguration rootConfiguration,
            SerializationModuleConfigurationCollection moduleConfigurationCollection,
            IItemPackage itemPackage,
            PackageMode packageMode,
            IEnumerable<SyncRoleResult> syncedRolesResults,
            EnvironmentConfiguration endpoint = null);
    }
}
