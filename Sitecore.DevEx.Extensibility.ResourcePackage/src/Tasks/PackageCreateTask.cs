/*
 * Creates resource packages from a project's sitecore.json module configuration. Execute validates
 * the options, resolves the root configuration from the Config path, and reads the module
 * configurations selected by the include and exclude patterns. It then groups every module's
 * include subtrees by database name. Those groups go to the base class's CreatePackageAsync,
 * together with a field filter built from the modules and the root serialization settings, and one
 * package is written per database.
 */
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.ResourcePackage.Client;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration.ModuleConfiguration;
using Sitecore.DevEx.Serialization.Client.Filtering;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Extensibility.ResourcePackage.Tasks
{
    /// <summary>
    /// Driven by PackageCreateCommand through Execute; the package writing itself lives in
    /// PackageCreateTaskBase.
    /// </summary>
    public class PackageCreateTask : PackageCreateTaskBase
    {
        private readonly IRootConfigurationManager _rootConfigurationManager;
        private readonly ISerializationModuleConfigurationManager _serializationConfigurationManager;
        /// <summary>
        /// Passed into ReadSerializationConfiguration so module name patterns in Include and
        /// Exclude can be matched against the configured modules.
        /// </summary>
        private readonly IModuleGlobResolver _moduleGlobResolver;

        public PackageCreateTask(IRootConfigurationManager rootConfigurationManager, 
            ISerializationModuleConfigurationManager serializationConfigurationManager,
            IResourcePackageTreeSyncOperationsFactory treeSyncOperationFactory, 
            ILogger<PackageCreateTask> logger,
            IResourceItemPackageFactory itemPackageFactory,
            IModuleGlobResolver moduleGlobResolver, 
            ITreeSyncOperationExecutor treeSyncOperationExecutor) 
            : base(itemPackageFactory, logger, treeSyncOperationFactory, treeSyncOperationExecutor)
        {
            _rootConfigurationManager = rootConfigurationManager;
            _serializationConfigurationManager = serializationConfigurationManager;
            _moduleGlobResolver = moduleGlobResolver;
        }
        /// <summary>
        /// Exceptions from validation, configuration reading or package creation are not caught
        /// here and reach the caller.
        /// </summary>
        public async Task Execute(PackageCreateTaskOptions options)
        {
            // Validation has to come first because it appends the ".dat" extension to Output,
            // which the package factory later uses to build file names, and rejects
            // include/exclude overlaps before any file is touched.
            options.Validate();
            var rootConfiguration = await _rootConfigurationManager.ResolveRootConfiguration(options.Config);
            var moduleConfigurations = await _serializationConfigurationManager.ReadSerializationConfiguration(
                rootConfiguration,
                _moduleGlobResolver,
                options.Include,
                options.Exclude);

            Dictionary<string, List<FilesystemTreeSpec>> databaseSubtreeDictionary = ResolveDatabaseSubtreeDictionary(moduleConfigurations);

            // This filter is built from the same module set that supplied the subtrees, so field
            // rules match the included modules.
            IFieldFilter fieldFilter = new ConfigurationFieldFilter(moduleConfigurations, rootConfiguration.Serialization);

            await CreatePackageAsync(options, databaseSubtreeDictionary, fieldFilter);
        }

        /// <summary>
        /// Groups include specs by database in module order, then include order. For example,
        /// module A with includes in master and core plus module B with one in master gives
        /// {"master": [A1, B1], "core": [A2]}. Keys use the default case-sensitive comparer, so
        /// "master" and "Master" would produce two packages.
        /// </summary>
        private static Dictionary<string, List<FilesystemTreeSpec>> ResolveDatabaseSubtreeDictionary(SerializationModuleConfigurationCollection moduleConfigurations)
        {
            var databaseSubtreeDictionary = new Dictionary<string, List<FilesystemTreeSpec>>();
            foreach (var moduleConfiguration in moduleConfigurations)
            {
                foreach (var databaseSubtree in moduleConfiguration.Items.Includes)
                {
                    // The first include seen for a database creates its list; later ones append to
                    // it.
                    if (!databaseSubtreeDictionary.TryGetValue(databaseSubtree.Database, out var databaseSubtrees))
                    {
                        databaseSubtreeDictionary[databaseSubtree.Database] = databaseSubtrees = new List<FilesystemTreeSpec>();
                    }
                    databaseSubtrees.Add(databaseSubtree);
                }
            }
            return databaseSubtreeDictionary;
        }
    }
}
