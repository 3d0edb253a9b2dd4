/*
 * Synchronises serialized roles, users and items between the folder that holds sitecore.json and
 * the environments that folder configures, and also runs validation, publishing, login and a
 * background watch. Each public operation reads sitecore.json again through
 * ReadRootConfigurationAsync, and most then resolve module configurations through a new
 * ModuleGlobResolver and pick an environment by name. Role and user sync takes two calls:
 * Discover*SyncOperationsAsync compares the server store with the filesystem store for each
 * allowed module and returns Add, Update or Delete operations, and Update*Async applies them to
 * the server on Push or to files under the module folder otherwise. Item sync pairs each
 * discovered command with the tree sync operation that produced it, so ExecuteCommandsAsync can
 * later run them on that operation. The background watch task and its cancellation source are
 * shared state guarded by _backgroundWatchTaskLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GraphQL.Common.Exceptions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Authentication;
using Sitecore.DevEx.Configuration.Client.Serialization;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Core.Client.GraphQl;
using Sitecore.DevEx.Extensibility.Serialization.Tasks;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;
using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.Models.Users;
using Sitecore.DevEx.Serialization.RolePredicate.Interfaces;
using Sitecore.DevEx.Serialization.Roles.Client.Datasource;
using Sitecore.DevEx.Serialization.Roles.Client.Models;
using Sitecore.DevEx.Serialization.Users.Client.DataSources;
using Sitecore.DevEx.Serialization.Users.Client.Models.Interfaces;
using Sitecore.DevEx.Serialization.UserPredicate.Interfaces;
using SYMENIA.PermissiveParser.Contracts;
using SYMENIA.VSIX.Authentication;
using SYMENIA.VSIX.Configuration.Models;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.Models;
using SYMENIA.VSIX.Models.Users;
using SYMENIA.VSIX.PermissiveParser.Models;
using Task = System.Threading.Tasks.Task;
using SyncTaskOptions = SYMENIA.VSIX.Models.SyncTaskOptions;
using SyncDirection = Sitecore.DevEx.Configuration.Models.SyncDirection;
using Sitecore.DevEx.Publishing.Client.Models;
using Sitecore.DevEx.Publishing.Client.Publishing;
using Sitecore.DevEx.Telemetry.Client.Abstractions;
using Tasks = System.Threading.Tasks;

namespace SYMENIA.VSIX.Services
{
    /// <summary>
    /// Dispose raises ServiceDisposing before it stops any background watch, so subscribers run
    /// while a watch may still be active.
    /// </summary>
    internal class SYMENIAService : ISVSService, IDisposable
    {
        /// <summary>
        /// Appended after the module's relative serialization path in GetRolesFolderPath; for a
        /// module file in C:\p\m with relative path "serialization", roles go under
        /// C:\p\m\serialization\_roles.
        /// </summary>
        internal const    string RolesFolderSuffix = "_roles";
        /// <summary>
        /// Users get the same layout as roles, but under this suffix, through GetUsersFolderPath.
        /// </summary>
        internal const    string UsersFolderSuffix = "_users";
        private readonly  ILoggerFactory _loggerFactory;
        private readonly  ILogger _logger;
        private readonly  IModuleGuard _moduleGuard;

        private readonly  IRolePredicateConfigurationFactory _rolePredicateConfigurationFactory;
        private readonly  IRoleSerializationFormatter _roleFormatter;
        private readonly  IUserSerializationFormatter _userFormatter;
        /// <summary>
        /// Not invoked here; it is handed to each new role or user data-store factory, which
        /// creates API clients when it needs them.
        /// </summary>
        private readonly  Func<ISitecoreApiClient> _apiClientFactory;
        private readonly  IRootConfigurationManager _rootConfigurationManager;
        private readonly  ISerializationModuleConfigurationManager _serializationConfigurationManager;
        
        private readonly ITreeSyncOperationFactory _treeSyncFactory;

        private readonly  IExternalPackageResolver _externalPackageResolver;
        /// <summary>
        /// Kept so that each operation can build its own ModuleGlobResolver without asking the
        /// factory again.
        /// </summary>
        private readonly  ILogger<ModuleGlobResolver> _moduleGlobResolverLogger;
        private readonly  ISVSConfigurationParser<VSIXRootConfig> _sicConfigurationParser;
        /// <summary>
        /// The same lock is taken by BackgroundWatch and by the watch task's finally block, because
        /// both reset _backgroundWatchTask and _backgroundWatchTaskCancellation to null.
        /// </summary>
        private readonly object _backgroundWatchTaskLock;
        /// <summary>
        /// Non-null while a watch is running or shutting down.
        /// </summary>
        private Task _backgroundWatchTask;
        /// <summary>
        /// Created fresh for each watch start; cancelling it is how a running watch is asked to
        /// stop.
        /// </summary>
        private CancellationTokenSource _backgroundWatchTaskCancellation;
        private readonly WatchTask _watchTask;
        private readonly IAuthenticationService _authenticationService;
        private readonly ITelemetryClient _telemetryClient;
        private readonly IUserPredicateConfigurationFactory _userPredicateConfigurationFactory;
        /// <summary>
        /// Folder that holds sitecore.json; it is also the working directory for the dotnet
        /// processes and the Config value passed to the watch.
        /// </summary>
        public string SitecoreConfigurationRootPath { get; }
        public event EventHandler ServiceDisposing;

        /// <summary>
        /// Only stores its dependencies; the one piece of work is creating two loggers and logging
        /// the root path that was found.
        /// </summary>
        public SYMENIAService(
            string sitecoreConfigRootPath,
            ILoggerFactory loggerFactory,
            IModuleGuard moduleGuard,
            IRolePredicateConfigurationFactory rolePredicateConfigurationFactory,
            IRoleSerializationFormatter roleFormatter,
            IUserSerializationFormatter userFormatter,
            Func<ISitecoreApiClient> apiClientFactory,
            IRootConfigurationManager rootConfigurationManager,
            ISerializationModuleConfigurationManager serializationConfigurationManager,
            ITreeSyncOperationFactory treeSyncFactory,
            IExternalPackageResolver externalPackageResolver,
            ISVSConfigurationParser<VSIXRootConfig> sicConfigurationParser,
            WatchTask watchTask,
            IAuthenticationService authenticationService,
            ITelemetryClient telemetryClient,
            IUserPredicateConfigurationFactory userPredicateConfigurationFactory)
        {
            SitecoreConfigurationRootPath = sitecoreConfigRootPath;
            _loggerFactory = loggerFactory;
            _logger = loggerFactory.CreateLogger<SYMENIAService>();
            // This logger is passed to every ModuleGlobResolver the service creates.
            _moduleGlobResolverLogger = loggerFactory.CreateLogger<ModuleGlobResolver>();
            _logger.LogInformation(Resources.FoundSitecoreJSON, sitecoreConfigRootPath);
            _moduleGuard = moduleGuard;
            _rolePredicateConfigurationFactory = rolePredicateConfigurationFactory;
            _roleFormatter = roleFormatter;
            _userFormatter = userFormatter;
            _apiClientFactory = apiClientFactory;
            _rootConfigurationManager = rootConfigurationManager;
            _serializationConfigurationManager = serializationConfigurationManager;
            _treeSyncFactory = treeSyncFactory;
            _externalPackageResolver = externalPackageResolver;
            _sicConfigurationParser = sicConfigurationParser;
            // The lock object must exist before BackgroundWatch can be called.
            _backgroundWatchTaskLock = new object();
            _watchTask = watchTask;
            _authenticationService = authenticationService;
            _telemetryClient = telemetryClient;
            _userPredicateConfigurationFactory = userPredicateConfigurationFactory;
        }

        /// <summary>
        /// Returns both the permissive-parser view and the strongly typed root configuration;
        /// module configurations are loaded only when the caller asks, because resolving module
        /// globs walks the file system.
        /// </summary>
        public async Task<SYMENIAConfiguration> GetConfigurationAsync(bool getSerializationConfiguration = false)
        {
            try
            {
                // The parser has to be initialised with the root path before its RootConfiguration
                // is read in the initializer below.
                _sicConfigurationParser.Initialize(SitecoreConfigurationRootPath);
                SYMENIAConfiguration config    = new SYMENIAConfiguration
                {
                    PPRootConfiguration = _sicConfigurationParser.RootConfiguration,
                    RootConfiguration   = await ReadRootConfigurationAsync().ConfigureAwait(false)
                };

                // Without the flag, SerializationModuleConfigurations is not assigned here.
                if (getSerializationConfiguration)
                {
                    // A new resolver is built on each call, so glob results are not carried over
                    // between calls.
                    var moduleGlobResolver = new ModuleGlobResolver(_moduleGlobResolverLogger, _externalPackageResolver);
                    var serializationModuleConfigurations = 
                        await _serializationConfigurationManager.ReadSerializationConfiguration(config.RootConfiguration,
                            moduleGlobResolver).ConfigureAwait(false);
                    config.SerializationModuleConfigurations = serializationModuleConfigurations;
                }

                return config;
            }
            catch (Exception exception)
            {
                // The failure is logged before it is rethrown; throw; keeps the original stack
                // trace for the caller.
                _logger.LogError(exception, Resources.Exception_GettingSYMENIAConfiguration);
                throw;
            }
        }

        /// <summary>
        /// Writes the parsed JSON object back to ParsedFilePath as indented JSON; when
        /// FullyParsedObject is null the method returns and the file is left untouched.
        /// </summary>
        public void WriteModuleConfiguration(VSIXModuleConfig module)
        {
            if (module.FullyParsedObject == null)
                return;

            // FileMode.Create truncates an existing file or creates a new one; the using
            // declarations dispose jsonWriter, writer and fileStream in reverse order when the
            // method ends, which flushes the output.
            using var fileStream = new FileStream(module.ParsedFilePath, FileMode.Create, FileAccess.Write);
            using var writer = new StreamWriter(fileStream);
            using JsonTextWriter jsonWriter = new JsonTextWriter(writer);
            jsonWriter.Formatting = Formatting.Indented;
            module.FullyParsedObject.WriteTo(jsonWriter);
        }

        public Task WriteRootConfigurationAsync(RootConfiguration root)
        {
            // Writing is delegated to the configuration manager; this method does not itself check
            // which file is written.
            return _rootConfigurationManager.SaveRootConfiguration(root);
        }

        /// <summary>
        /// Applies operations from DiscoverRoleSyncOperationsAsync, grouped by an anonymous key
        /// built from ModuleConfiguration and Predicate, so operations share a group only when both
        /// members compare equal.
        /// </summary>
        public async Task UpdateRolesAsync(IEnumerable<RoleSyncOperation> roleOperations, SyncTaskOptions options)
        {
            var rootConfiguration = await ReadRootConfigurationAsync();

            var roleSyncGroups = roleOperations.GroupBy(r => new
            {
                r.ModuleConfiguration, r.Predicate
            });

            // Push changes the server; any other direction changes files on disk.
            if (options.Direction == SyncDirection.Push)
            {
                // Throws InvalidOperationException before any change if the environment, or the
                // environment it references, is not defined.
                var environment = GetEnvironmentByName(rootConfiguration, options.EnvironmentName);
                var roleDataRepositoryFactory = new RoleDataRepositoryFactory(_loggerFactory, _apiClientFactory, environment);
                // One server store is shared by every group in this call.
                var serverDataStore = roleDataRepositoryFactory.CreateRoleDataStore();

                foreach (var roleSyncGroup in roleSyncGroups)
                {
                    foreach (var (role, operation, updatedRole) in roleSyncGroup.Select(r => (r.RoleData, r.Operation, r.UpdatedRoleData)))
                    {
                        // The sync is limited to this one role name, so each SyncAsync call only
                        // concerns that role on the server.
                        var predicate = new SingleRolePredicate(role.RoleName);
                        
                        Queue<IRoleCommand> commands;
                        switch (operation)
                        {
                            // Add supplies the role itself as the desired data.
                            case RoleSyncOperationType.Add:
                                commands = await serverDataStore.SyncAsync(new[] { role }, null, predicate).ConfigureAwait(false);
                                break;
                            // Delete supplies an empty sequence under the same one-role predicate,
                            // so the store syncs that role against no data.
                            case RoleSyncOperationType.Delete:
                                commands = await serverDataStore.SyncAsync(Enumerable.Empty<IRoleData>(), null, predicate).ConfigureAwait(false);
                                break;
                            // Update supplies UpdatedRoleData, which discovery sets to the local
                            // role on Push.
                            case RoleSyncOperationType.Update:
                                commands = await serverDataStore.SyncAsync(new[] { updatedRole }, null, predicate).ConfigureAwait(false);
                                break;
                            default:
                                // Any operation value other than the three above stops the whole
                                // run; commits already made for earlier roles remain.
                                throw new ArgumentOutOfRangeException();
                        }

                        // Commands are committed one role at a time right after they are computed,
                        // so a failure partway through leaves earlier roles already changed on the
                        // server.
                        await serverDataStore.CommitSynchronizationAsync(commands, string.Empty);
                    }
                }
            }
            else
            {
                foreach (var roleSyncGroup in roleSyncGroups)
                {
                    // SourceIdentifier is used as a file path, and its directory is the base under
                    // which the roles folder is built.
                    var primaryFolder = Path.GetDirectoryName(roleSyncGroup.Key.ModuleConfiguration.SourceIdentifier);
                    var rolesRootFolder = GetRolesFolderPath(rootConfiguration, primaryFolder);

                    foreach (var (role, operation, updatedRole) in roleSyncGroup.Select(r => (r.RoleData, r.Operation, r.UpdatedRoleData)))
                    {
                        // The path comes from the original role's name even for Update, so updated
                        // data overwrites the file named after that role.
                        var path = GetPathForRole(rolesRootFolder, role);
                        var folder = Path.GetDirectoryName(path);

                        switch (operation)
                        {
                            case RoleSyncOperationType.Add:
                                await WriteSerializedRoleAsync(folder, path, role).ConfigureAwait(false);
                                break;
                            case RoleSyncOperationType.Delete:
                                // A file that is already gone is skipped, so deleting a role that
                                // has no file is not an error.
                                if (File.Exists(path)) { File.Delete(path); }
                                break;
                            case RoleSyncOperationType.Update:
                                // On Pull, discovery sets UpdatedRoleData to the server's role, so
                                // the server's copy replaces the local file.
                                await WriteSerializedRoleAsync(folder, path, updatedRole).ConfigureAwait(false);
                                break;

                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works the same way as UpdateRolesAsync, but with user data stores, SingleUserPredicate
        /// and the user formatter.
        /// </summary>
        public async Task UpdateUsersAsync(IEnumerable<UserSyncOperation> userOperations, SyncTaskOptions options)
        {
            var rootConfiguration = await ReadRootConfigurationAsync();

            var userSyncGroups = userOperations.GroupBy(u => new
            {
                u.ModuleConfiguration, u.Predicate
            });

            if (options.Direction == SyncDirection.Push)
            {
                var environment = GetEnvironmentByName(rootConfiguration, options.EnvironmentName);
                // A new serialization formatter factory is created for each call, separate from
                // the injected _userFormatter.
                var userDataSourceFactory = new UserDataSourceFactory(_loggerFactory, _apiClientFactory, environment, new UserSerializationFormatterFactory());
                var dataStore = userDataSourceFactory.CreateUserDataStore();

                foreach (var userSyncGroup in userSyncGroups)
                {
                    foreach (var (user, operation, updatedUser) in userSyncGroup.Select(r => (r.UserData, r.Operation, r.UpdatedUserData)))
                    {
                        // Scoping the sync to one user name keeps each SyncAsync call to that user
                        // on the server.
                        var predicate = new SingleUserPredicate(user.UserName);

                        Queue<IUserCommand> commands;
                        switch (operation)
                        {
                            case UserSyncOperationType.Add:
                                commands = await dataStore.SyncAsync(new[] { user }, null, predicate).ConfigureAwait(false);
                                break;
                            case UserSyncOperationType.Delete:
                                // Delete supplies no user data under the one-user predicate, so
                                // the store syncs that user against nothing.
                                commands = await dataStore.SyncAsync(Enumerable.Empty<IUserData>(), null, predicate).ConfigureAwait(false);
                                break;
                            case UserSyncOperationType.Update:
                                commands = await dataStore.SyncAsync(new[] { updatedUser }, null, predicate).ConfigureAwait(false);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        // Each user is committed as soon as its commands are built; an exception
                        // later does not undo earlier commits.
                        await dataStore.CommitSynchronizationAsync(commands, string.Empty);
                    }
                }
            }
            else
            {
                foreach (var userSyncGroup in userSyncGroups)
                {
                    // The user folder is derived from the directory of the module's
                    // SourceIdentifier, as it is for roles.
                    var primaryFolder = Path.GetDirectoryName(userSyncGroup.Key.ModuleConfiguration.SourceIdentifier);
                    var usersRootFolder = GetUsersFolderPath(rootConfiguration, primaryFolder);

                    foreach (var (user, operation, updatedUser) in userSyncGroup.Select(u => (u.UserData, u.Operation, u.UpdatedUserData)))
                    {
                        // Path derivation follows the same domain-to-folder layout as roles,
                        // through GetPathForUser.
                        var path = GetPathForUser(usersRootFolder, user);
                        var folder = Path.GetDirectoryName(path);

                        switch (operation)
                        {
                            case UserSyncOperationType.Add:
                                await WriteSerializedUserAsync(folder, path, user).ConfigureAwait(false);
                                break;
                            case UserSyncOperationType.Delete:
                                // A missing file is skipped, so Delete does not fail when nothing
                                // was serialized.
                                if (File.Exists(path)) { File.Delete(path); }
                                break;
                            case UserSyncOperationType.Update:
                                // On Pull, UpdatedUserData is the server's user, which overwrites
                                // the local file.
                                await WriteSerializedUserAsync(folder, path, updatedUser).ConfigureAwait(false);
                                break;

                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each module that the guard allows in this direction and that has role predicates,
        /// loads the matching roles from the server and the filesystem, matches them by RoleName
        /// and emits one operation per difference. For example, with server {A, B}, local {B', C},
        /// a changed membership on B, and Pull, the result is A Add, B Update (RoleData B',
        /// UpdatedRoleData B) and C Delete.
        /// </summary>
        public async Task<IEnumerable<RoleSyncOperation>> DiscoverRoleSyncOperationsAsync(SyncTaskOptions options)
        {
            var roleOperations = new List<RoleSyncOperation>();
            var rootConfiguration = await ReadRootConfigurationAsync();
            var environment = GetEnvironmentByName(rootConfiguration, options.EnvironmentName);
            var moduleGlobResolver = new ModuleGlobResolver(_moduleGlobResolverLogger, _externalPackageResolver);
            // Include and Exclude narrow which modules are read.
            var moduleConfigurations = await _serializationConfigurationManager.ReadSerializationConfiguration(rootConfiguration, moduleGlobResolver, options.Include, options.Exclude);
            var roleDataRepositoryFactory = new RoleDataRepositoryFactory(_loggerFactory, _apiClientFactory, environment);
            var sitecoreDataStore = roleDataRepositoryFactory.CreateRoleDataStore();
            // The filesystem store is built from every module configuration, and the per-module
            // predicate below restricts what it returns.
            var localDataStore = roleDataRepositoryFactory.CreateFilesystemRoleDataStore(rootConfiguration, moduleConfigurations);

            foreach (var moduleConfiguration in moduleConfigurations)
            {
                // Modules the guard rejects for this direction, and modules with no role
                // predicates, produce no operations.
                var isAllow = _moduleGuard.IsAllowed(moduleConfiguration, options.Direction).Success;

                if (!isAllow || !moduleConfiguration.Roles.Any())
                    continue;

                // The set is new for each module, so the duplicate check compares predicates
                // within this module's Roles using RolePredicateItem equality.
                var processedRolePredicates = new HashSet<RolePredicateItem>();

                foreach (var role in moduleConfiguration.Roles)
                {
                    if (processedRolePredicates.Contains(role))
                    {
                        var conflictingModule = processedRolePredicates
                            .First(_ => processedRolePredicates.Contains(role));

                        // One duplicate ends discovery with InvalidConfigurationException, and
                        // operations already collected for earlier modules are not returned.
                        throw new InvalidConfigurationException($"The role predicate {role} was included in multiple places. Found valid roles within these modules:" + Environment.NewLine + moduleConfiguration.SourceIdentifier + Environment.NewLine + conflictingModule.ModuleSourceIdentifier);
                    }

                    // Each predicate is tagged with its source module before it is recorded.
                    role.ModuleSourceIdentifier = moduleConfiguration.SourceIdentifier;
                    processedRolePredicates.Add(role);
                }

                // RemoveOrphansForRoles from sitecore.json is passed into the predicate
                // configuration that both stores query with.
                var predicate = _rolePredicateConfigurationFactory.GetPredicateConfiguration(moduleConfiguration.Roles, rootConfiguration.Serialization.RemoveOrphansForRoles);
                var serverRolesCollection = await sitecoreDataStore.GetAllByPredicate(predicate, options.CancellationToken);

                // ToDictionary throws ArgumentException if a store returns two roles with the same
                // RoleName.
                var serverRoles = serverRolesCollection.ToDictionary(k => k.RoleName, v => v);
                var localRoles = (await localDataStore.GetAllByPredicate(predicate, options.CancellationToken)).ToDictionary(k => k.RoleName, v => v);

                foreach (var serverRole in serverRoles.Values)
                {
                    var operation = new RoleSyncOperation
                    {
                        ModuleConfiguration = moduleConfiguration,
                        Predicate = predicate
                    };

                    if (localRoles.TryGetValue(serverRole.RoleName, out var localRole))
                    {
                        // Only MemberOfRoles is compared. The role is skipped when no server
                        // membership is missing locally and the counts match: server {a, b}
                        // against local {b, a} is skipped, while server {a} against local {a, c}
                        // differs in count and becomes an Update.
                        if (!serverRole.MemberOfRoles.Any(memberOfRole => !localRole.MemberOfRoles.Contains(memberOfRole) || serverRole.MemberOfRoles.Count() != localRole.MemberOfRoles.Count()))
                        {
                            continue;
                        }

                        // RoleData is the copy being replaced and UpdatedRoleData is the copy to
                        // write; UpdateRolesAsync relies on this on both branches.
                        operation.Operation = RoleSyncOperationType.Update;

                        switch (options.Direction)
                        {
                            case SyncDirection.Push:
                                operation.RoleData = serverRole;
                                operation.UpdatedRoleData = localRole;
                                break;
                            case SyncDirection.Pull:
                                operation.RoleData = localRole;
                                operation.UpdatedRoleData = serverRole;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    else
                    {
                        // A role that exists only on the server is deleted from the server on Push
                        // so that it matches disk, and written locally on Pull.
                        operation.RoleData = serverRole;

                        switch (options.Direction)
                        {
                            case SyncDirection.Push:
                                operation.Operation = RoleSyncOperationType.Delete;
                                break;
                            case SyncDirection.Pull:
                                operation.Operation = RoleSyncOperationType.Add;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    roleOperations.Add(operation);
                }

                // Remove orphans check
                var localOnlyRoles = localRoles.Values.Where(localRole => !serverRoles.ContainsKey(localRole.RoleName));
                // Select is deferred, but the foreach below enumerates it only once, so each
                // operation object is created once and then given its Operation before it is
                // added.
                var orphanOperations = localOnlyRoles.Select(localRole => new RoleSyncOperation
                {
                    ModuleConfiguration = moduleConfiguration,
                    RoleData = localRole,
                    Predicate = predicate
                });

                foreach (var orphanOperation in orphanOperations)
                {
                    // A role that exists only locally is added to the server on Push and its file
                    // is deleted on Pull.
                    switch (options.Direction)
                    {
                        case SyncDirection.Push:
                            orphanOperation.Operation = RoleSyncOperationType.Add;
                            break;
                        case SyncDirection.Pull:
                            orphanOperation.Operation = RoleSyncOperationType.Delete;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    roleOperations.Add(orphanOperation);
                }
            }

            return roleOperations;
        }

        /// <summary>
        /// Same algorithm as DiscoverRoleSyncOperationsAsync, over usernames; here an unchanged
        /// pair is detected with IUserData.Equals rather than by comparing role memberships.
        /// </summary>
        public async Task<IEnumerable<UserSyncOperation>> DiscoverUserSyncOperationsAsync(SyncTaskOptions options)
        {
            var userOperations = new List<UserSyncOperation>();
            var rootConfiguration = await ReadRootConfigurationAsync();
            var environment = GetEnvironmentByName(rootConfiguration, options.EnvironmentName);
            var moduleGlobResolver = new ModuleGlobResolver(_moduleGlobResolverLogger, _externalPackageResolver);
            // Include and Exclude filter the modules whose user predicates are considered.
            var moduleConfigurations = await _serializationConfigurationManager.ReadSerializationConfiguration(rootConfiguration, moduleGlobResolver, options.Include, options.Exclude);
            var userDataSourceFactory = new UserDataSourceFactory(_loggerFactory, _apiClientFactory, environment, new UserSerializationFormatterFactory());
            var sitecoreDataStore = userDataSourceFactory.CreateUserDataStore();
            var localDataStore = userDataSourceFactory.CreateFilesystemUserDataStore(rootConfiguration, moduleConfigurations);

            foreach (var moduleConfiguration in moduleConfigurations)
            {
                var isAllow = _moduleGuard.IsAllowed(moduleConfiguration, options.Direction).Success;

                // Users() is a method, and it is called again for the loop and for the predicate
                // below.
                if (!isAllow || !moduleConfiguration.Users().Any())
                    continue;

                // Duplicates are checked per module with UserPredicateItem equality.
                var processedUserPredicates = new HashSet<UserPredicateItem>();

                foreach (var user in moduleConfiguration.Users())
                {
                    if (processedUserPredicates.Contains(user))
                    {
                        var conflictingModule = processedUserPredicates
                            .First(_ => processedUserPredicates.Contains(user));

                        // One duplicate user predicate aborts discovery entirely.
                        throw new InvalidConfigurationException($"The user predicate {user} was included in multiple places. Found valid users within these modules:" + Environment.NewLine + moduleConfiguration.SourceIdentifier + Environment.NewLine + conflictingModule.ModuleSourceIdentifier);
                    }

                    user.ModuleSourceIdentifier = moduleConfiguration.SourceIdentifier;
                    processedUserPredicates.Add(user);
                }

                // RemoveOrphansForUsers from sitecore.json shapes the predicate used against both
                // stores.
                var predicate = _userPredicateConfigurationFactory.GetPredicateConfiguration(moduleConfiguration.Users(), rootConfiguration.Serialization.RemoveOrphansForUsers);
                var serverUsersCollection = await sitecoreDataStore.GetAllByPredicate(predicate, options.CancellationToken);

                // Two users with the same UserName in either store make ToDictionary throw.
                var serverUsers = serverUsersCollection.ToDictionary(k => k.UserName, v => v);
                var localUsers = (await localDataStore.GetAllByPredicate(predicate, options.CancellationToken)).ToDictionary(k => k.UserName, v => v);

                foreach (var serverUser in serverUsers.Values)
                {
                    var operation = new UserSyncOperation
                    {
                        ModuleConfiguration = moduleConfiguration,
                        Predicate = predicate
                    };

                    if (localUsers.TryGetValue(serverUser.UserName, out var localUser))
                    {
                        // A pair is skipped when Equals on the server user reports the local user
                        // as equal; any other pair becomes an Update.
                        if (serverUser.Equals(localUser)) { continue; }

                        // On Push the server copy is replaced by the local one; on Pull it is the
                        // other way round.
                        operation.Operation = UserSyncOperationType.Update;
                        switch (options.Direction)
                        {
                            case SyncDirection.Push:
                                operation.UserData = serverUser;
                                operation.UpdatedUserData = localUser;
                                break;
                            case SyncDirection.Pull:
                                operation.UserData = localUser;
                                operation.UpdatedUserData = serverUser;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    else
                    {
                        // A user that exists only on the server is deleted on Push and added
                        // locally on Pull.
                        operation.UserData = serverUser;
                        switch (options.Direction)
                        {
                            case SyncDirection.Push:
                                operation.Operation = UserSyncOperationType.Delete;
                                break;
                            case SyncDirection.Pull:
                                operation.Operation = UserSyncOperationType.Add;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    userOperations.Add(operation);
                }

                // Remove orphans check
                var localOnlyUsers = localUsers.Values.Where(localUser => !serverUsers.ContainsKey(localUser.UserName));
                // The deferred Select is consumed once by the foreach, so each mutated operation
                // is the same object that gets added.
                var orphanOperations  = localOnlyUsers.Select(localUser => new UserSyncOperation
                {
                    ModuleConfiguration = moduleConfiguration,
                    UserData = localUser,
                    Predicate = predicate
                });

                // A user that exists only locally is added to the server on Push and its file is
                // removed on Pull.
                foreach (var orphanOperation in orphanOperations)
                {
                    switch (options.Direction)
                    {
                        case SyncDirection.Push:
                            orphanOperation.Operation = UserSyncOperationType.Add;
                            break;
                        case SyncDirection.Pull:
                            orphanOperation.Operation = UserSyncOperationType.Delete;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    userOperations.Add(orphanOperation);
                }
            }

            return userOperations;
        }


        /// <summary>
        /// Allows exactly one retry after an interactive login if the first attempt is not
        /// authenticated.
        /// </summary>
        public Task<IEnumerable<ExecutableCommandBuilderResult>> DiscoverSyncCommandsAsync(SyncTaskOptions options)
        {
            return DiscoverSyncCommandsAsync(options, true);
        }

        /// <summary>
        /// ConfigureAwait(true) is used throughout, so continuations resume on the caller's
        /// captured context.
        /// </summary>
        private async Task<IEnumerable<ExecutableCommandBuilderResult>> DiscoverSyncCommandsAsync(SyncTaskOptions options, bool retryAfterLogin)
        {
            var rootConfiguration = await ReadRootConfigurationAsync().ConfigureAwait(true);
            var serializationConfiguration = await _serializationConfigurationManager.ReadSerializationConfiguration(
                               rootConfiguration,
                               new ModuleGlobResolver(_moduleGlobResolverLogger, _externalPackageResolver), options.Include, options.Exclude)
                           .ConfigureAwait(true);

            EnvironmentConfiguration environmentConfiguration;

            // A null name falls back to "default"; unlike GetEnvironmentByName, this lookup does
            // not link a referenced environment.
            if (!rootConfiguration.Environments.TryGetValue(options.EnvironmentName ?? "default", out environmentConfiguration))
            {
                throw new

                    InvalidOperationException($"Endpoint {options.EnvironmentName} was not defined. Please create the endpoint in the configuration management tool.");
            }
            try
            {
                var discoveredCommands = new List<ExecutableCommandBuilderResult>();

                // The factory receives the sync direction and the debug-signature flag along with
                // the environment and the serialization settings.
                var operations = this._treeSyncFactory.CreateBetweenSitecoreAndFiles(
                    environmentConfiguration,
                    serializationConfiguration,
                    rootConfiguration.Serialization,
                    options.Direction,
                    options.UseDebugSignatures);

                foreach (var operation in operations)
                {
                    // Each operation is initialised before its commands are discovered, and
                    // operations are handled one after another.
                    await operation.Initialize(options.CancellationToken).ConfigureAwait(true);

                    // The push flag is derived from the direction, so any direction other than
                    // Push is treated as a pull here.
                    var commandBuilderResults = await operation.DiscoverCommands(options.Direction == SyncDirection.Push, options.CancellationToken).ConfigureAwait(true);

                    // Each result is paired with the operation that produced it, which
                    // ExecuteCommandsAsync needs later.
                    discoveredCommands.AddRange(commandBuilderResults.Select(cbr => new ExecutableCommandBuilderResult() { CommandBuilderResult = cbr, Operation = operation }));
                }

                // Results from all operations are returned together in discovery order.
                return discoveredCommands;
            }
            catch (NotAuthenticatedException authEx) when (retryAfterLogin)
            {
                // try to connect to serialization service
                await AuthenticateEnvironmentAsync(environmentConfiguration.Name).ConfigureAwait(true);
                // try executing the command again after the authentication succeeded
                return await DiscoverSyncCommandsAsync(options, false).ConfigureAwait(true);
            }
            catch (AggregateException aggregateEx)
            {
                // A NotAuthenticatedException wrapped in an AggregateException triggers the same
                // single login-and-retry; the retry passes false, so a second authentication
                // failure is not retried.
                if (aggregateEx.InnerExceptions
                    .Where(e => e is NotAuthenticatedException)
                    .Any() && retryAfterLogin)
                {
                    // try to connect to serialization service
                    await AuthenticateEnvironmentAsync(environmentConfiguration.Name).ConfigureAwait(true);
                    // try executing the command again after the authentication succeeded
                    return await DiscoverSyncCommandsAsync(options, false).ConfigureAwait(true);
                }
                // This rethrow does not reach the logging clause below, because exceptions thrown
                // inside a catch block are not handled by the sibling catch clauses of the same
                // try.
                throw;

            }
            catch (Exception ex)
            {
                // Every other failure, including a NotAuthenticatedException on the retry, is
                // logged and rethrown.
                _logger.LogError(ex, "Sync operation with Sitecore failed");
                throw;
            }

        }

        /// <summary>
        /// Runs the CLI command in the root folder and returns every stdout and stderr line it
        /// printed, in arrival order.
        /// </summary>
        public Task<List<string>> ValidateInstanceConfigurationAsync()
        {
            return ExecuteCommand("sic push -w");
        }

        /// <summary>
        /// Quotes a value for Windows-style command-line parsing: backslashes before a quote are
        /// doubled and the quote is escaped, and trailing backslashes are doubled because the
        /// closing quote follows them. For example, a"b becomes "a\"b", x\ becomes "x\\", and null
        /// becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // The pattern captures the run of backslashes before each quote; the replacement
            // writes that run twice, then a backslash and the quote.
            var escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", "$1$1\\\"");
            // A trailing run of backslashes is doubled so that it cannot escape the closing quote
            // added on the next line.
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Runs dotnet sitecore with the given arguments on a thread-pool thread and finishes when
        /// the process exits or is killed after about 15 seconds.
        /// </summary>
        private Task<List<string>> ExecuteCommand(string sitecoreCommand)
        {
            return Task.Run(() =>
            {
                List<string> results = new List<string>();
                // Because "sitecore" is the first argument to dotnet, the CLI is run as a dotnet
                // tool resolved from the root folder, which is the working directory.
                var commandProcess = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        Arguments = "sitecore " + sitecoreCommand,
                        CreateNoWindow = true,
                        ErrorDialog = false,
                        FileName = "dotnet",
                        LoadUserProfile = true,
                        RedirectStandardError = true,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        WorkingDirectory = SitecoreConfigurationRootPath,
                        UseShellExecute = false
                    }
                };

                using (commandProcess)
                {
                    try
                    {
                        // Handlers are attached before Start; a null Data marks the end of a
                        // stream and is ignored.
                        commandProcess.OutputDataReceived += (sender, e) =>
                        {
                            if (e.Data != null)
                            {
                                _logger.LogInformation(e.Data);
                                results.Add(e.Data);
                            }
                        };

                        commandProcess.ErrorDataReceived += (sender, e) =>
                        {
                            if (e.Data != null)
                            {
                                _logger.LogError(e.Data);
                                results.Add(e.Data);
                            }
                        };
                        // Start throws if dotnet cannot be launched, and the catch below turns
                        // that into an ApplicationException.
                        commandProcess.Start();

                        // Asynchronous line reading can only begin after Start, and both streams
                        // are read so that neither pipe fills and blocks the child.
                        commandProcess.BeginErrorReadLine();
                        commandProcess.BeginOutputReadLine();

                        // The loop polls HasExited every 100 ms rather than blocking, so that
                        // elapsed time can be checked.
                        var start = DateTime.Now;
                        while (!commandProcess.HasExited)
                        {
                            // if the process takes longer than 15 seconds, kill it
                            // this can happen when the process is waiting for the user
                            // to authentication to get a token
                            System.Threading.Thread.Sleep(100);
                            if (DateTime.Now.Subtract(start).TotalSeconds > 15)
                            {
                                // After Kill the loop keeps polling until HasExited turns true.
                                commandProcess.Kill();
                            }
                        }

                        // HasExited does not wait for the asynchronous readers, so this pause
                        // gives late output lines time to reach the handlers before the list is
                        // returned.
                        Thread.Sleep(200);

                        return results;
                    }
                    catch (Exception ex)
                    {
                        // Any failure, including a failure to start, is wrapped with install
                        // guidance, and the original is kept as the inner exception.
                        throw new ApplicationException("Execution of login command '" + sitecoreCommand + "' failed.\nPlease verify that the developer tools are installed.\n" +
                            "The tools can be installed with the command: dotnet tool install -g sitecore.cli --add-source [url to tool feed]", ex);
                    }
                }
            });
        }

        /// <summary>
        /// Runs the CLI login for the named endpoint, only logs its output, and does not check the
        /// exit code; the task completes when the process exits or is killed after 15 seconds, so
        /// completion does not confirm that login succeeded.
        /// </summary>
        public Task AuthenticateEnvironmentAsync(string endpoint)
        {

            return Task.Run(() =>
            {
                var commandProcess = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        Arguments = "sitecore login -n " + QuoteArgument(endpoint),
                        CreateNoWindow = true,
                        ErrorDialog = false,
                        FileName = "dotnet",
                        LoadUserProfile = true,
                        RedirectStandardError = true,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        WorkingDirectory = SitecoreConfigurationRootPath,
                        UseShellExecute = false
                    }
                };

                using (commandProcess)
                {
                    try
                    {

                        commandProcess.OutputDataReceived += (sender, e) =>
                        {
                            if (e.Data != null)
                            {
                                _logger.LogInformation(e.Data);
                            }
                        };
                        commandProcess.ErrorDataReceived += (sender, e) =>
                        {
                            if (e.Data != null)
                            {
                                _logger.LogError(e.Data);
                            }
                        };
                        // Start throws if dotnet is unavailable, and the wrapper below reports it.
                        commandProcess.Start();

                        commandProcess.BeginErrorReadLine();
                        commandProcess.BeginOutputReadLine();

                        var start = DateTime.Now;
                        // Same 100 ms polling and 15-second cap as ExecuteCommand; there is no
                        // extra pause after exit because nothing is collected.
                        while (!commandProcess.HasExited)
                        {
                            // if the process takes longer than 15 seconds, kill it
                            // this can happen when the process is waiting for the user
                            // to authentication to get a token
                            System.Threading.Thread.Sleep(100);
                            if (DateTime.Now.Subtract(start).TotalSeconds > 15)
                            {
                                commandProcess.Kill();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ApplicationException("Execution of login command 'sitecore login -n " + endpoint + "' failed.\nPlease verify that the developer tools are installed.\n" +
                            "The tools can be installed with the command: dotnet tool install -g sitecore.cli --add-source [url to tool feed]", ex);
                    }
                }
            });
        }

        /// <summary>
        /// The commands are copied into a queue in enumeration order; new CancellationToken() is
        /// the default token, which can never be cancelled.
        /// </summary>
        public Task ExecuteCommandsAsync(TreeSyncOperation operation, IEnumerable<IItemCommand> commands)
        {
            return operation.ExecuteCommands(new Queue<IItemCommand>(commands), new CancellationToken());
        }

        public async Task PublishEnvironmentAsync(string environmentName)
        {
            // The whole environment is published through the publishing client, and the returned task ends when
            // publishing does.
            var environment = await SVSVSIXPackage.Container.GetRequiredService<IEnvironmentConfigurationProvider>()
                .GetEnvironmentConfigurationAsync(SitecoreConfigurationRootPath, environmentName).ConfigureAwait(false);
            // Both services come from the package's static container at call time and are not
            // injected; PublishMode.Smart is the only mode used here.
            await SVSVSIXPackage.Container.GetRequiredService<IContentPublisher>()
                .PublishContent(environment, new PublishingOptions { PublishMode = PublishMode.Smart }).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs validation over file-only tree sync operations and returns true only if every
        /// operation passes.
        /// </summary>
        public async Task<bool> ValidateSerializationConfigurationAsync(ValidateTaskOptions options)
        {
            var rootConfiguration = await ReadRootConfigurationAsync();
            var moduleGlobResolver = new ModuleGlobResolver(_moduleGlobResolverLogger, _externalPackageResolver);
            var moduleConfigurations = await _serializationConfigurationManager.ReadSerializationConfiguration(rootConfiguration, moduleGlobResolver, options.Include, options.Exclude);
            // Only files and module configurations are used, so no environment is resolved for
            // validation.
            var treeSyncOperations = _treeSyncFactory.CreateWithFilesOnly(moduleConfigurations, rootConfiguration.Serialization);

            var executor = new TreeSyncOperationExecutor(_loggerFactory);
            bool overallResult = true;
            
            foreach (var treeSyncOperation in treeSyncOperations)
            {
                // A failed operation does not stop the loop, so every operation is validated and
                // overallResult stays false once any one fails. options.CancellationToken is not
                // passed here; only the telemetry call receives it.
                if (!await executor.ExecuteTreeSyncOperationValidation(treeSyncOperation, options.Fix, false, new CancellationToken()))
                {
                    overallResult = false;
                }
            }

            // The telemetry setting is read on each call, so a change takes effect at the next
            // validation.
            var configStorage = SVSVSIXPackage.Container.GetRequiredService<IConfigurationStorage>();

            if (configStorage.Settings.TelemetryEnabled)
            {
                await _telemetryClient.Track(
                    "ValidateCommand", 
                    new Dictionary<string, object>{{"validateResult", overallResult }}, 
                    options.CancellationToken).ConfigureAwait(false);
            }

            return overallResult;
        }

        /// <summary>
        /// Blocks the caller for up to TimeoutInSeconds while any running watch is stopped.
        /// </summary>
        public void Dispose()
        {
            ServiceDisposing?.Invoke(this, EventArgs.Empty);
            BackgroundWatch(false, null);
        }

        /// <summary>
        /// Overwrites physicalPath with indented JSON; unlike WriteModuleConfiguration, there is no
        /// null check, so a null updatedResource fails at WriteTo after the file has already been
        /// truncated.
        /// </summary>
        public void UpdateResource(string physicalPath, JObject updatedResource)
        {
            using var fileStream = new FileStream(physicalPath, FileMode.Create, FileAccess.Write);
            using var writer = new StreamWriter(fileStream);
            using JsonTextWriter jsonWriter = new JsonTextWriter(writer);
            jsonWriter.Formatting = Formatting.Indented;
            updatedResource.WriteTo(jsonWriter);
        }

        /// <summary>
        /// Seconds BackgroundWatch waits for a cancelled watch; multiplied by 1000 for Task.Wait.
        /// </summary>
        private const int TimeoutInSeconds = 2;

        /// <summary>
        /// With enableWatch true, any existing watch is stopped first and a new one is started on
        /// the thread pool; with false, the running watch is cancelled and the shared fields are
        /// cleared. watcherShutdown is captured by the new watch and invoked from its finally
        /// block, whichever way the watch ends.
        /// </summary>
        public void BackgroundWatch(bool enableWatch, Action watcherShutdown)
        {
            if (enableWatch)
            {
                if (_backgroundWatchTask != null)
                {
                    // Recursive stop; the stop branch does not use watcherShutdown, so the
                    // previous watch still calls the callback it captured when it was started.
                    BackgroundWatch(false, watcherShutdown);
                }

                lock (_backgroundWatchTaskLock)
                {
                    // The cancellation source is created before Task.Run, inside the lock, so the
                    // task body can read its token.
                    _backgroundWatchTaskCancellation = new CancellationTokenSource();

                    // Task.Run with an async lambda returns a task that covers the whole awaited
                    // watch, not just its first synchronous part.
                    _backgroundWatchTask = Task.Run(
                        async () =>
                        {
                            try
                            {
                                _logger.LogInformation("Watch enabled");

                                // The watch runs until its token is cancelled or it throws.
                                await _watchTask.Execute(
                                    new WatchTaskOptions
                                    {
                                        AllowFileChanges = false,
                                        CancellationToken = _backgroundWatchTaskCancellation.Token,
                                        SkipPull = false,
                                        Config = SitecoreConfigurationRootPath
                                    }).ConfigureAwait(false);
                            }
                            catch (TaskCanceledException)
                            {
                                // Cancellation through the token is reported as an information
                                // message, not as an error.
                                _logger.LogInformation("Watch disabled");
                            }
                            catch (Exception exc) when (exc.InnerException is InvalidConfigurationException)
                            {
                                // Catch filters are checked in order: an inner
                                // InvalidConfigurationException gets the credentials message, an
                                // inner GraphQLException gets its own message, and anything else,
                                // including an InvalidConfigurationException thrown directly
                                // without being wrapped, falls to the generic handler.
                                SVSVSIXPackage.Container.GetRequiredService<IVSIXService>().HandleError(exc,
                                    "Unable to start Watcher, please check your environment credentials and refresh login.");
                            }
                            catch (Exception exc) when (exc.InnerException is GraphQLException expCtx)
                            {
                                SVSVSIXPackage.Container.GetRequiredService<IVSIXService>().HandleError(exc,
                                    expCtx.Message);
                            }
                            catch (Exception exc)
                            {
                                // Errors go to the package-level VSIX service; the exception does
                                // not escape the background task.
                                SVSVSIXPackage.Container.GetRequiredService<IVSIXService>().HandleError(exc, "Background serialization watcher failed");
                            }
                            finally
                            {
                                // Runs on every exit path, clears the shared state under the lock,
                                // and calls the shutdown callback while the lock is still held.
                                lock (_backgroundWatchTaskLock)
                                {
                                    _backgroundWatchTaskCancellation.Dispose();
                                    _backgroundWatchTask = null;
                                    _backgroundWatchTaskCancellation = null;
                                    watcherShutdown?.Invoke();
                                }
                            }
                        });
                }
            }
            else
            {
                // Nothing has been started, or the watch has already cleaned up after itself, so
                // there is nothing to stop.
                if (_backgroundWatchTaskCancellation == null)
                {
                    return;
                }

                // Cancellation is only a request; the wait gives the watch at most
                // TimeoutInSeconds (2 s, so 2000 ms) to finish, and a watch still running then is
                // not disposed, because a running Task cannot be disposed.
                _backgroundWatchTaskCancellation.Cancel();
                // The bool returned by Wait, which says whether the task finished in time, is
                // discarded; cleanup below happens either way.
                _ = _backgroundWatchTask.Wait(TimeoutInSeconds * 1000);

                lock (_backgroundWatchTaskLock)
                {
                    // Only a completed task may be disposed; Dispose on a task still running would
                    // throw.
                    if (_backgroundWatchTask != null && _backgroundWatchTask.IsCompleted)
                    {
                        _backgroundWatchTask.Dispose();
                    }
                    _backgroundWatchTaskCancellation?.Dispose();
                    _backgroundWatchTaskCancellation = null;
                    _backgroundWatchTask = null;
                }
            }
        }

        /// <summary>
        /// Builds the file path for a role under sourcePath; a null, empty or whitespace sourcePath
        /// throws ArgumentNullException. For example, sourcePath R and role "extranet\Editors" give
        /// R\extranet\Editors followed by the formatter's extension.
        /// </summary>
        protected virtual string GetPathForRole(string sourcePath, IRoleData role)
        {
            if (string.IsNullOrWhiteSpace(sourcePath))
            {
                throw new ArgumentNullException(nameof(sourcePath));
            }

            // "domain\role" is stored as <domain>/<role>.yml, one folder per domain.
            return Path.Combine(sourcePath, Path.Combine(role.RoleName.Split('\\')) + _roleFormatter.FileExtension);
        }

        /// <summary>
        /// A username is split on backslashes the same way, so "extranet\jdoe" is stored as jdoe
        /// plus the extension, inside an extranet folder; a name with no backslash lands directly
        /// in sourcePath.
        /// </summary>
        protected virtual string GetPathForUser(string sourcePath, IUserData user)
        {
            if (string.IsNullOrWhiteSpace(sourcePath))
            {
                throw new ArgumentNullException(nameof(sourcePath));
            }

            return Path.Combine(sourcePath, Path.Combine(user.UserName.Split('\\')) + _userFormatter.FileExtension);
        }

        /// <summary>
        /// CreateDirectory also creates any missing intermediate folders; File.Create truncates an
        /// existing file, and the stream is disposed only after the formatter has finished writing.
        /// </summary>
        private async Task WriteSerializedRoleAsync(string parent, string path, IRoleData data)
        {
            if (!Directory.Exists(parent))
            {
                Directory.CreateDirectory(parent);
            }

            using (var writer = File.Create(path))
            {
                await _roleFormatter.WriteSerializedRole(data, writer).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same as WriteSerializedRoleAsync, but for users and the user formatter.
        /// </summary>
        private async Tasks.Task WriteSerializedUserAsync(string parent, string path, IUserData data)
        {
            if (!Directory.Exists(parent))
            {
                Directory.CreateDirectory(parent);
            }

            using (var writer = File.Create(path))
            {
                await _userFormatter.WriteSerializedUser(data, writer).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Path.Combine discards the module folder if DefaultModuleRelativeSerializationPath is
        /// itself a rooted path.
        /// </summary>
        private static string GetRolesFolderPath(RootConfiguration rootConfiguration, string path)
        {
            return Path.Combine(path,
                rootConfiguration.Serialization.DefaultModuleRelativeSerializationPath,
                RolesFolderSuffix);
        }

        /// <summary>
        /// Mirrors GetRolesFolderPath, with the users suffix.
        /// </summary>
        private static string GetUsersFolderPath(RootConfiguration rootConfiguration, string path)
        {
            return Path.Combine(path,
                rootConfiguration.Serialization.DefaultModuleRelativeSerializationPath,
                UsersFolderSuffix);
        }

        /// <summary>
        /// No caching: sitecore.json is read again for each operation, so edits to it are picked up
        /// the next time an operation runs.
        /// </summary>
        private Task<RootConfiguration> ReadRootConfigurationAsync()
        {
            var rootConfigFilePath = Path.Combine(SitecoreConfigurationRootPath, "sitecore.json");
            return _rootConfigurationManager.ReadRootConfiguration(rootConfigFilePath);
        }
        
        /// <summary>
        /// A null name falls back to "default". A referenced environment is followed only one level
        /// and linked through SetReferenceEnvironmentLink; a missing referenced environment throws
        /// the same message, which names the requested endpoint and not the missing reference.
        /// </summary>
        private EnvironmentConfiguration GetEnvironmentByName(RootConfiguration rootConfiguration, string envName)
        {
            if (!rootConfiguration.Environments.TryGetValue(envName ?? "default", out var endpoint))
            {
                throw new InvalidOperationException($"Endpoint {envName} was not defined. Please create the endpoint in the configuration management tool.");
            }

            if (!endpoint.HasReferencedEnvironment)
            {
                return endpoint;
            }

            if (!rootConfiguration.Environments.TryGetValue(endpoint.ReferenceEnvironment, out var reference))
            {
                throw new InvalidOperationException($"Endpoint {envName} was not defined. Please create the endpoint in the configuration management tool.");
            }

            endpoint.SetReferenceEnvironmentLink(reference);
            return endpoint;
        }
    }
}
