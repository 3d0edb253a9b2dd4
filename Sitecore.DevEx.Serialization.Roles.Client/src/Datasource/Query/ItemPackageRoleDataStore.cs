/*
 * Turns source roles into commands that add each role to an item package instead of writing them
 * to disk. SyncAsync builds one AddRoleToPackageCommand per role, with paths rooted at the
 * module's Namespace plus the serialization path and "_roles". Nothing existing is read or
 * compared and the predicate is not consulted, so no updates or removals arise.
 * CommitSynchronizationAsync runs the queue in order with the store's formatter and logger.
 */
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Client.Datasources.Package;
using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.Roles.Client.Models;
using Sitecore.DevEx.Serialization.Roles.Client.Query;
using Sitecore.DevEx.Serialization.Roles.Client.Services;
using Sitecore.DevEx.Serialization.RolePredicate.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Serialization.Roles.Client.Datasource.Query
{
    public partial class ItemPackageRoleDataStore : IRoleDataStore
    {
        private readonly IItemPackage _itemPackage;
        private readonly IRoleSerializationFormatter _formatter;
        private readonly RootConfiguration _rootConfiguration;
        private readonly IReadOnlyList<SerializationModuleConfiguration> _moduleConfigurations;
        private readonly ILogger _logger;

        /// <summary>
        /// No argument is null-checked, so a missing dependency shows up only when it is first
        /// used.
        /// </summary>
        public ItemPackageRoleDataStore(
            RootConfiguration rootConfiguration,
            IReadOnlyList<SerializationModuleConfiguration> moduleConfigurations,
            IItemPackage itemPackage,
            IRoleSerializationFormatter roleFormatter,
            ILogger logger)
        {
            _itemPackage = itemPackage;
            _formatter = roleFormatter;
            _rootConfiguration = rootConfiguration;
            _moduleConfigurations = moduleConfigurations;
            _logger = logger;
        }

        /// <summary>
        /// Completes synchronously, and the queue keeps the order of sourceRoles.
        /// </summary>
        public Task<Queue<IRoleCommand>> SyncAsync(IEnumerable<IRoleData> sourceRoles, SerializationModuleConfiguration moduleConfiguration, IRolePredicateConfiguration rolePredicate)
        {
            var syncRolesResult = new Queue<IRoleCommand>();
            // The module Namespace takes the place of the module folder used by the filesystem
            // store. For example, "Project.Site" gives "Project.Site/<relative path>/_roles" with
            // the platform's separator.
            var rolesRootFolder = Path.Combine(moduleConfiguration.Namespace,
                _rootConfiguration.Serialization.DefaultModuleRelativeSerializationPath, "_roles");

            foreach (var role in sourceRoles)
            {
                // Uses the same "<domain>/<role><extension>" naming as the filesystem store, so
                // package entries and disk files share names.
                var path = Path.Combine(rolesRootFolder, FilesystemRoleDataStore.GetRoleRelativePath(role, _formatter.FileExtension));

                // Every command is built around the one package given at construction.
                syncRolesResult.Enqueue(new AddRoleToPackageCommand(_itemPackage)
                {
                    RolePath = path,
                    RoleData = role
                });
            }

            return Task.FromResult(syncRolesResult);
        }

        /// <summary>
        /// Same drain-and-count loop as the filesystem store, but no folder is created here and the
        /// identifier plays no part.
        /// </summary>
        public async Task<int> CommitSynchronizationAsync(Queue<IRoleCommand> roles, string identifier)
        {
            var resCount = 0;

            while (roles.Count > 0)
            {
                var role = roles.Dequeue();

                await ((ICommandExecutable)role).ProcessAsync(_formatter, _logger);

                resCount++;
            }

            return resCount;
        }

        /// <summary>
        /// Builds the same root that SyncAsync uses, so callers see the package paths the commands
        /// were given.
        /// </summary>
        protected virtual string GetRootPathByModule(SerializationModuleConfiguration moduleConfiguration)
        {
            if (moduleConfiguration == null)
            {
                throw new System.ArgumentNullException(nameof(moduleConfiguration));
            }

            return Path.Combine(moduleConfiguration.Namespace,
                _rootConfiguration.Serialization.DefaultModuleRelativeSerializationPath, "_roles");
        }
    }
}
