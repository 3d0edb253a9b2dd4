/*
 * Plans and applies role synchronization between serialized role files, an item package and the
 * role store built from an endpoint. Each public entry point builds a source and a destination
 * store from the sync direction or package mode. Planning then walks every module the guard
 * allows, rejects any role predicate that appears twice, reads matching roles from the source and
 * asks the destination for a queue of commands per module. Committing rebuilds the stores from the
 * same inputs and hands each module's queue to the destination, summing the counts returned. This
 * lets planning and committing run as separate calls, with the results held between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Client.Serialization.Models;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Core.Client.GraphQl;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting.Yaml;
using Sitecore.DevEx.Serialization.Client.Datasources.Package;
using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.Roles.Client.Datasource;
using Sitecore.DevEx.Serialization.Roles.Client.Models;
using Sitecore.DevEx.Serialization.Roles.Client.Query;
using Sitecore.DevEx.Serialization.RolePredicate.Interfaces;
using Sitecore.DevEx.Client.Logging;

namespace Sitecore.DevEx.Serialization.Roles.Client.Services
{
    public class RolesService : IRolesService
    {
        /// <summary>
        /// Passed on, without being called here, to every repository factory this service creates.
        /// </summary>
        private readonly Func<ISitecoreApiClient> _apiClientFactory;
        /// <summary>
        /// Kept so that each repository factory receives the same logger factory.
        /// </summary>
        private readonly ILoggerFactory _loggerFactory;
        private readonly IRolePredicateConfigurationFactory _rolePredicateConfigurationFactory;
        private readonly IModuleGuard _moduleGuard;
        private readonly ILogger _logger;

        public RolesService(
            ILoggerFactory loggerFactory,
            Func<ISitecoreApiClient> apiClientFactory,
            IRolePredicateConfigurationFactory rolePredicateConfigurationFactory,
            IModuleGuard moduleGuard)
        {
            // Each dependency is checked here, so a missing registration fails at construction
            // rather than on the first sync.
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            _apiClientFactory = apiClientFactory ?? throw new ArgumentNullException(nameof(apiClientFactory));
            _rolePredicateConfigurationFactory = rolePredicateConfigurationFactory ?? throw new ArgumentNullException(nameof(rolePredicateConfigurationFactory));
            _moduleGuard = moduleGuard ?? throw new ArgumentNullException(nameof(moduleGuard));
            _logger = loggerFactory.CreateLogger<RolesService>();
        }

        /// <summary>
        /// Plans and then commits the role changes for the direction: Push copies role files to
        /// the server, Pull copies server roles to files. Returns the number of commands applied.
        /// </summary>
        public async Task<int> SyncRoles(
            RootConfiguration rootConfiguration,
            SerializationModuleConfigurationCollection moduleConfigurationCollection,
            EnvironmentConfiguration endpoint,
            SyncDirection syncDirection)
        {
            // A duplicate predicate throws during planning, before any commit. A YAML read error
            // instead ends planning early, and the modules planned before it are still committed.
            var results = await SyncRolesAsync(rootConfiguration, moduleConfigurationCollection, endpoint, syncDirection);
            return await CommitRoleSynchronizationAsync(rootConfiguration, moduleConfigurationCollection, endpoint, syncDirection, results);
        }

        public async Task<IEnumerable<SyncRoleResult>> SyncRolesAsync(
            RootConfiguration rootConfiguration, 
            SerializationModuleConfigurationCollection moduleConfigurationCollection, 
            EnvironmentConfiguration endpoint, 
            SyncDirection syncDirection)
        {
            var providers = PrepareProviders(rootConfiguration, moduleConfigurationCollection, endpoint, syncDirection);
            // Item1 is the source store and Item2 is the destination store.
            return await PerformSyncRolesAsync(rootConfiguration, moduleConfigurationCollection, syncDirection, providers.Item1, providers.Item2);
        }

        public async Task<int> CommitRoleSynchronizationAsync(
            RootConfiguration rootConfiguration, 
            SerializationModuleConfigurationCollection moduleConfigurationCollection, 
            EnvironmentConfiguration endpoint, 
            SyncDirection syncDirection, 
            IEnumerable<SyncRoleResult> syncedRolesResults)
        {
            // New stores are built from the same inputs, so the results passed in may come from an
            // earlier SyncRolesAsync call. Only the destination store is used here.
            var providers = PrepareProviders(rootConfiguration, moduleConfigurationCollection, endpoint, syncDirection);

            var committedCount = 0;
            foreach (var syncRoleResult in syncedRolesResults)
            {
                // Each module's queue is committed separately and tagged with that module's
                // identifier. The total adds up the returned counts, so modules returning 3 and 2
                // give 5.
                committedCount += await providers.Item2.CommitSynchronizationAsync(syncRoleResult.Commands, syncRoleResult.SourceIdentifier);
            }
            return committedCount;
        }

        public async Task<int> CommitRoleSynchronizationAsync(
            RootConfiguration rootConfiguration, 
            SerializationModuleConfigurationCollection moduleConfigurationCollection, 
            IItemPackage itemPackage, 
            PackageMode packageMode, 
            IEnumerable<SyncRoleResult> syncedRolesResults, 
            EnvironmentConfiguration endpoint = null)
        {
            // Uses the same commit loop as the overload above, but the stores come from the
            // package mode. The endpoint is passed through to the repository factory even when it
            // is null.
            var providers = PrepareProviders(rootConfiguration, moduleConfigurationCollection, itemPackage, packageMode, endpoint);

            var committedCount = 0;
            foreach (var syncRoleResult in syncedRolesResults)
            {
                committedCount += await providers.Item2.CommitSynchronizationAsync(syncRoleResult.Commands, syncRoleResult.SourceIdentifier);
            }
            return committedCount;
        }

        /// <summary>
        /// Plans and then commits the role changes: Write (ToPackage) copies role files into the
        /// package, Unpack (FromPackage) copies the package's roles to the server. Returns the
        /// number of commands applied.
        /// </summary>
        public async Task<int> SyncRolesWithItemPackageAsync(
            RootConfiguration rootConfiguration, 
            SerializationModuleConfigurationCollection moduleConfigurationCollection, 
            IItemPackage itemPackage, 
            PackageMode packageMode, 
            EnvironmentConfiguration endpoint = null)
        {
            var providers = PrepareProviders(rootConfiguration, moduleConfigurationCollection, itemPackage, packageMode, endpoint);
            // Package syncs always run the module guard and planning as TargetEnvironment,
            // whatever the package mode.
            var results = await PerformSyncRolesAsync(rootConfiguration, moduleConfigurationCollection, SyncDirection.TargetEnvironment, providers.Item1, providers.Item2);
            // The commit rebuilds the stores from the same package and mode rather than reusing
            // the pair built just above.
            return await CommitRoleSynchronizationAsync(rootConfiguration, moduleConfigurationCollection, itemPackage, packageMode, results, endpoint);
        }

        private Tuple<IRoleDataStore, IRoleDataStore> PrepareProviders(
            RootConfiguration rootConfiguration, 
            SerializationModuleConfigurationCollection moduleConfigurationCollection, 
            EnvironmentConfiguration endpoint,
            SyncDirection syncDirection)
        {
            // The factory is bound to this endpoint, and both stores below come from it.
            var repositoryFactory = GetRoleDataRepositoryFactory(endpoint);

            IRoleDataStore source; 
            IRoleDataStore destination;

            // TargetEnvironment reads role files and writes to the store the factory builds from
            // the endpoint; SourceEnvironment swaps the two. Any other value throws before any
            // store is read.
            switch (syncDirection)
            {
                case SyncDirection.TargetEnvironment:
                    source = repositoryFactory.CreateFilesystemRoleDataStore(rootConfiguration, moduleConfigurationCollection);
                    destination = repositoryFactory.CreateRoleDataStore();
                    break;
                case SyncDirection.SourceEnvironment:
                    source = repositoryFactory.CreateRoleDataStore();
                    destination = repositoryFactory.CreateFilesystemRoleDataStore(rootConfiguration, moduleConfigurationCollection);
                    break;
                default:
                    throw new InvalidOperationException("syncDirection was invalid!");
            }

            return new Tuple<IRoleDataStore, IRoleDataStore>(source, destination);
        }

        private Tuple<IRoleDataStore, IRoleDataStore> PrepareProviders(
            RootConfiguration rootConfiguration, 
            SerializationModuleConfigurationCollection moduleConfigurationCollection, 
            IItemPackage itemPackage, 
            PackageMode packageMode, 
            EnvironmentConfiguration endpoint = null)
        {
            var repositoryFactory = GetRoleDataRepositoryFactory(endpoint);

            IRoleDataStore source;
            IRoleDataStore destination;

            // ToPackage reads role files and writes into the package store. FromPackage reads the
            // package and writes to the endpoint's role store.
            switch (packageMode)
            {
                case PackageMode.ToPackage:
                    source = repositoryFactory.CreateFilesystemRoleDataStore(rootConfiguration, moduleConfigurationCollection);
                    destination = repositoryFactory.CreateItemPackageRoleDataStore(rootConfiguration, moduleConfigurationCollection, itemPackage);
                    break;
                case PackageMode.FromPackage:
                    source = repositoryFactory.CreateItemPackageRoleDataStore(rootConfiguration, moduleConfigurationCollection, itemPackage);
                    destination = repositoryFactory.CreateRoleDataStore();
                    break;
                default:
                    throw new InvalidOperationException("packageMode was invalid!");
            }

            return new Tuple<IRoleDataStore, IRoleDataStore>(source, destination);
        }

        private async Task<IEnumerable<SyncRoleResult>> PerformSyncRolesAsync(
            RootConfiguration rootConfiguration, 
            SerializationModuleConfigurationCollection moduleConfigurationCollection, 
            SyncDirection syncDirection, 
            IRoleDataStore source, 
            IRoleDataStore destination)
        {
            // Keeps every predicate seen so far across all modules, so a predicate repeated in a
            // later module is caught.
            var processedRolePredicates = new List<RolePredicateItem>();
            var syncRolesResult = new List<SyncRoleResult>();

            foreach (SerializationModuleConfiguration moduleConfiguration in moduleConfigurationCollection)
            {
                // A module the guard rejects is logged at verbose level and planned no further,
                // and its predicates do not join the duplicate check.
                var guardResult = _moduleGuard.IsAllowed(moduleConfiguration, syncDirection);
                if (!guardResult.Success)
                {
                    _logger.LogConsoleVerbose($"[roles] {guardResult.Message}", ConsoleColor.Green);
                    continue;
                }

                // Validate role predicates
                if (moduleConfiguration.Roles.Any())
                {
                    foreach (var role in moduleConfiguration.Roles)
                    {
                        // Contains and First use the predicate's Equals, so equal predicates in
                        // two modules, or twice in one module, cause a throw. The message names
                        // the current module and the one first recorded, which is the same module
                        // in the second case.
                        if (processedRolePredicates.Contains(role))
                        {
                            var knownRule = processedRolePredicates.First(_ => _.Equals(role));
                            throw new InvalidConfigurationException($"The role predicate {role} was included in multiple places. Found valid roles within these modules:" +
                                Environment.NewLine +
                                moduleConfiguration.SourceIdentifier +
                                Environment.NewLine +
                                knownRule.ModuleSourceIdentifier);
                        }
                        // The configured predicate object itself is stamped with its module, and
                        // the duplicate message reads this value back later.
                        role.ModuleSourceIdentifier = moduleConfiguration.SourceIdentifier;

                        processedRolePredicates.Add(role);
                    }

                    // Built per module from the root serialization settings. Its
                    // RemoveOrphansForRolesWithFallback value is what the predicate receives as
                    // removeOrphans.
                    var serializationConfiguration = new SerializationConfiguration(rootConfiguration.Serialization);
                    var predicate = GetRolePredicate(moduleConfiguration.Roles.ToList(),
                        serializationConfiguration.RemoveOrphansForRolesWithFallback);

                    var sourceItems = new List<Serialization.Models.Roles.IRoleData>();
                    try
                    {
                        // Source roles are read with no cancellation, and only YamlFormatException
                        // is caught, so any other failure propagates out of planning.
                        sourceItems = (await source.GetAllByPredicate(predicate, CancellationToken.None)).ToList();
                    }
                    catch (YamlFormatException ex)
                    {
                        // Returns the results already planned for earlier modules. This module and
                        // every later one are skipped, and the change count and summary below are
                        // not logged.
                        _logger.LogConsoleVerbose(string.Empty);
                        _logger.LogError($"[roles] {ex.Message}");
                        if (ex.InnerException is InvalidOperationException iex)
                        {
                            _logger.LogError($"[roles] {iex.Message}");
                        }
                        _logger.LogWarning($"[roles] MANUAL FIX: delete + pull fresh copy, or hand editing");
                        _logger.LogWarning($"[roles] Please fix your yml files to proceed with the serialization!");
                        return syncRolesResult;
                    }

                    // The destination compares the source roles with its own roles under the same
                    // predicate and returns the queued commands for this module.
                    syncRolesResult.Add(new SyncRoleResult()
                    {
                        Commands = await destination.SyncAsync(sourceItems, moduleConfiguration, predicate),
                        SourceIdentifier = moduleConfiguration.SourceIdentifier
                    });
                }
            }

            // Counts and prints every planned command across all modules. Reading Details on
            // assign or unassign commands needs both their RoleData and ParentRoleData to be set.
            var counter = 0;
            foreach (var syncRoleResult in syncRolesResult)
            {
                foreach (var command in syncRoleResult.Commands)
                {
                    counter++;
                    _logger.LogConsoleInformation(command.Details.Message, command.Details.Color);
                }
            }

            // A blank line separates the command list from the summary only when at least one
            // command was listed.
            if (counter > 0)
            {
                _logger.LogConsoleInformation(string.Empty);
            }

            _logger.LogConsoleInformation($"[roles] Discovered {counter} changes after evaluating role list.", ConsoleColor.Green);
            _logger.LogConsoleInformation(string.Empty);

            return syncRolesResult;
        }

        /// <summary>
        /// removeOrphans is passed unchanged to the injected predicate configuration factory.
        /// </summary>
        private IRolePredicateConfiguration GetRolePredicate(IReadOnlyList<RolePredicateItem> items, bool removeOrphans) =>
            _rolePredicateConfigurationFactory.GetPredicateConfiguration(items, removeOrphans);

        /// <summary>
        /// A new factory is built on every call, so each PrepareProviders call gets fresh stores
        /// bound to the given endpoint.
        /// </summary>
        private IRoleDataRepositoryFactory GetRoleDataRepositoryFactory(EnvironmentConfiguration endpointConfiguration) =>
            new RoleDataRepositoryFactory(_loggerFactory, _apiClientFactory, endpointConfiguration);
    }
}
