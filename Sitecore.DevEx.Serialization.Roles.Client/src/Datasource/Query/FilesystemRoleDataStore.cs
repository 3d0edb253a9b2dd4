/*
 * Compares roles from a source against role files kept under a module's "_roles" folder and turns
 * the differences into a queue of commands. SyncAsync reads every file with the formatter's
 * extension and pairs each source role with a file, by path first and then by name. For each role
 * it queues an add, an update or nothing, and files left unpaired become remove commands when
 * orphan removal is on. CommitSynchronizationAsync then runs that queue first-in first-out and
 * hands each command the same formatter used for reading, so SyncAsync must run before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.Roles.Client.Models;
using Sitecore.DevEx.Serialization.Roles.Client.Query;
using Sitecore.DevEx.Serialization.Roles.Client.Services;
using Sitecore.DevEx.Serialization.RolePredicate.Interfaces;

namespace Sitecore.DevEx.Serialization.Roles.Client.Datasource.Query
{
    public partial class FilesystemRoleDataStore : IRoleDataStore
    {
        private readonly IReadOnlyList<SerializationModuleConfiguration> _moduleConfigurations;
        private readonly RootConfiguration _rootConfiguration;
        private readonly IRoleSerializationFormatter _formatter;
        private readonly ILogger _logger;

        public FilesystemRoleDataStore(IReadOnlyList<SerializationModuleConfiguration> moduleConfigurations,
            RootConfiguration rootConfiguration, IRoleSerializationFormatter roleFormatter,
            ILogger<FilesystemRoleDataStore> logger)
        {
            _moduleConfigurations = moduleConfigurations ?? throw new ArgumentNullException(nameof(moduleConfigurations));
            _rootConfiguration = rootConfiguration ?? throw new ArgumentNullException(nameof(rootConfiguration));
            _formatter = roleFormatter ?? throw new ArgumentNullException(nameof(roleFormatter));
            // Unlike the other dependencies this is not null-checked; it is passed to each command
            // as the command runs.
            _logger = logger;
        }

        /// <summary>
        /// Only creates the roles folder and reads files here; nothing is written until commit.
        /// Adds and updates are queued in source order and removals come last.
        /// </summary>
        public virtual async Task<Queue<IRoleCommand>> SyncAsync(
            IEnumerable<IRoleData> sourceRoles,
            SerializationModuleConfiguration moduleConfiguration,
            IRolePredicateConfiguration rolePredicate)
        {
            var rolesRootFolder = GetRolesFolderPath(Path.GetDirectoryName(moduleConfiguration.SourceIdentifier));

            // Creating the folder first means the recursive search below finds nothing on a fresh
            // module rather than failing on a missing directory.
            Directory.CreateDirectory(rolesRootFolder);

            var allFiles = Directory.GetFiles(rolesRootFolder, "*" + _formatter.FileExtension, SearchOption.AllDirectories);

            // Each file is read and blocked on in turn. convertedRoles then serves as the pool of
            // on-disk roles not yet claimed by any source role.
            var convertedRoles = allFiles.Select(path => ReadSyncRole(path).Result).ToList();

            var syncRolesResult = new Queue<IRoleCommand>();

            foreach (var role in sourceRoles)
            {
                var path = GetPathForRole(rolesRootFolder, role);
                var parent = Path.GetDirectoryName(path);
                // The path match wins. The name match catches a role whose file has another name,
                // for example a file "old.yml" holding "sitecore\Author". Both comparisons ignore
                // case.
                var existingRole = convertedRoles.FirstOrDefault(r => r.SerializedItemId.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                    ?? convertedRoles.FirstOrDefault(r => r.RoleName.Equals(role.RoleName, StringComparison.InvariantCultureIgnoreCase));
                var existingRoleDirectory = Path.GetDirectoryName(existingRole?.SerializedItemId);

                // A match counts only when it sits in the target's folder. A match found elsewhere
                // leads to an add and stays in the pool, so it is queued for removal later if
                // orphans are removed.
                if (existingRole != null && existingRoleDirectory != null && existingRoleDirectory.Equals(parent, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Claiming the role here keeps the orphan pass from removing it.
                    convertedRoles.Remove(existingRole);

                    var isSameFile = existingRole.SerializedItemId.Equals(path, StringComparison.InvariantCultureIgnoreCase);

                    // Unchanged content at the expected path queues nothing. Otherwise an update
                    // is queued, and it carries the old file path only when the role moves to a
                    // new file name in the same folder.
                    if (!existingRole.Equals(role) || !isSameFile)
                    {
                        var serializedItemIdToRemove = isSameFile ? null : existingRole.SerializedItemId;
                        syncRolesResult.Enqueue(await UpdateRole(parent, path, role, serializedItemIdToRemove));
                    }
                }
                else
                {
                    syncRolesResult.Enqueue(await AddRole(parent, path, role));
                }
            }

            // Whatever is still in the pool had no source role in its folder, and these removals
            // are queued after every add and update.
            if (rolePredicate.RemoveOrphans)
            {
                RemoveOrphans(convertedRoles, syncRolesResult);
            }

            return syncRolesResult;
        }

        /// <summary>
        /// A command that is not ICommandExecutable raises InvalidCastException. A command that
        /// throws stops the loop and leaves the remaining commands in the queue. The identifier
        /// only decides which roles folder is created.
        /// </summary>
        public async Task<int> CommitSynchronizationAsync(Queue<IRoleCommand> roles, string identifier)
        {
            var rolesRootFolder = GetRolesFolderPath(Path.GetDirectoryName(identifier));

            var resCount = 0;

            Directory.CreateDirectory(rolesRootFolder);

            while (roles.Count > 0)
            {
                var role = roles.Dequeue();

                await ((ICommandExecutable)role).ProcessAsync(_formatter, _logger);

                resCount++;
            }

            return resCount;
        }

        /// <summary>
        /// Gives the same roles folder that SyncAsync works in; a null module throws before any
        /// path work.
        /// </summary>
        protected virtual string GetRootPathByModule(SerializationModuleConfiguration moduleConfiguration)
        {
            if (moduleConfiguration == null)
            {
                throw new ArgumentNullException(nameof(moduleConfiguration));
            }

            return GetRolesFolderPath(Path.GetDirectoryName(moduleConfiguration.SourceIdentifier));
        }

        protected virtual string GetPathForRole(string sourcePath, IRoleData role)
        {
            if (string.IsNullOrWhiteSpace(sourcePath))
            {
                throw new ArgumentNullException(nameof(sourcePath));
            }

            // For example, "sitecore\Author" with ".yml" gives "<root>/sitecore/Author.yml".
            return Path.Combine(sourcePath, GetRoleRelativePath(role, _formatter.FileExtension));
        }

        /// <summary>
        /// The file is opened read-only, other readers are allowed, and it stays open until the
        /// formatter has finished with it.
        /// </summary>
        protected virtual async Task<IRoleData> ReadSyncRole(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return await _formatter.ReadSerializedRole(stream, path);
            }
        }

        /// <summary>
        /// Builds the command synchronously; it records where the role goes but writes nothing
        /// itself.
        /// </summary>
        private async Task<IRoleCommand> AddRole(string parent, string path, IRoleData role)
        {
            return await Task.FromResult(new AddRoleCommand
            {
                RoleData = role,
                RolePath = path,
                ParentRolePath = parent
            });
        }

        /// <summary>
        /// A null serializedItemIdToRemove means the role keeps its current file.
        /// </summary>
        private async Task<IRoleCommand> UpdateRole(string parent, string path, IRoleData role, string serializedItemIdToRemove)
        {
            return await Task.FromResult(new UpdateRoleCommand
            {
                RoleData = role,
                SerializedItemIdToRemove = serializedItemIdToRemove,
                RolePath = path,
                ParentRolePath = parent
            });
        }

        /// <summary>
        /// Each leftover role becomes a remove command aimed at the file it was read from.
        /// </summary>
        private void RemoveOrphans(List<IRoleData> convertedRoles, Queue<IRoleCommand> syncedRolesResults)
        {
            foreach (var role in convertedRoles)
            {
                syncedRolesResults.Enqueue(new RemoveRoleCommand
                {
                    RoleData = role,
                    SerializedItemIdToRemove = role.SerializedItemId
                });
            }
        }

        /// <summary>
        /// Accepts only "domain\role" after trimming. "sitecore\Content Author" passes, and
        /// "sitecore\a\b" fails because it splits into three parts. An empty domain or role fails
        /// its pattern, since each pattern needs at least one character.
        /// </summary>
        private void ValidateRole(IRoleData role)
        {
            if (string.IsNullOrWhiteSpace(role.RoleName))
            {
                throw new InvalidConfigurationException("RolePredicateItem: \"RoleName\" can not be null or empty.");
            }

            var splitRoleName = role.RoleName.Trim().Split('\\');

            if (splitRoleName.Length != 2)
            {
                throw new InvalidConfigurationException($"RolePredicateItem: \"RoleName\" is invalid. \"[{role.RoleName}]\" should match the pattern: domain\\role");
            }

            var domainName = splitRoleName.First();
            var roleName = splitRoleName.Last();

            if (!Regex.IsMatch(domainName, "^[a-zA-Z0-9]+$"))
            {
                throw new InvalidConfigurationException("RolePredicateItem: The domain name can only contain the following characters: A-Z, a-z, 0-9 and cannot contain spaces.");
            }

            if (!Regex.IsMatch(roleName, "^[a-zA-Z0-9&\\s]+$"))
            {
                throw new InvalidConfigurationException("RolePredicateItem: The role name can only contain the following characters: A-Z, a-z, 0-9, ampersand and space.");
            }
        }

        /// <summary>
        /// For a module folder "C:\proj\Foo" and a relative path "serialization" this gives
        /// "C:\proj\Foo\serialization\_roles". A rooted relative path would make Path.Combine drop
        /// the module folder.
        /// </summary>
        private string GetRolesFolderPath(string path)
            => Path.Combine(path, _rootConfiguration.Serialization.DefaultModuleRelativeSerializationPath, "_roles");
    }
}
