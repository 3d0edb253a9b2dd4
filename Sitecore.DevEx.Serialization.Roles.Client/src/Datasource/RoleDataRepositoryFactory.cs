/*
 * Builds the role data stores: one backed by the Sitecore API, one over serialized files, and one
 * that adds roles to an item package. Each store gets its own typed logger from the shared logger
 * factory. The file and package stores each get a new YAML formatter. The API store gets a fresh
 * client from the supplied delegate with its endpoint set.
 */
using System;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Core.Client.GraphQl;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Roles.Client.Datasource.Query;
using System.Collections.Generic;
using Sitecore.DevEx.Serialization.Client.Datasources.Package;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Roles.Client.Query;
using Sitecore.DevEx.Serialization.Roles.Client.Models;
using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.RolePredicate.Interfaces;

namespace Sitecore.DevEx.Serialization.Roles.Client.Datasource
{
    public class RoleDataRepositoryFactory : IRoleDataRepositoryFactory
    {
        private readonly Func<ISitecoreApiClient> _apiClientFactory;
        private readonly EnvironmentConfiguration _endpointConfiguration;
        private readonly ILoggerFactory _loggerFactory;

        /// <summary>
        /// Only the logger factory is checked; a null client delegate fails only when
        /// CreateRoleDataStore invokes it.
        /// </summary>
        public RoleDataRepositoryFactory(ILoggerFactory loggerFactory, Func<ISitecoreApiClient> apiClientFactory, EnvironmentConfiguration endpointConfiguration)
        {
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            _apiClientFactory = apiClientFactory;
            _endpointConfiguration = endpointConfiguration;
        }

        /// <summary>
        /// Each call makes a new client and a new store.
        /// </summary>
        public IRoleDataStore CreateRoleDataStore()
            => new RoleDataStore(CreateApiClient(), _loggerFactory.CreateLogger<RoleDataStore>());

        public IRoleDataStore CreateFilesystemRoleDataStore(
            RootConfiguration rootConfiguration,
            IReadOnlyList<SerializationModuleConfiguration> moduleConfigurations)
            => new FilesystemRoleDataStore(moduleConfigurations, 
                rootConfiguration, CreateRoleSerializationFormatter(),
                _loggerFactory.CreateLogger<FilesystemRoleDataStore>());


        public IRoleDataStore CreateItemPackageRoleDataStore(
            RootConfiguration rootConfiguration,
            IReadOnlyList<SerializationModuleConfiguration> moduleConfigurations,
            IItemPackage itemPackage)
            => new ItemPackageRoleDataStore(rootConfiguration, moduleConfigurations, itemPackage, CreateRoleSerializationFormatter(), _loggerFactory.CreateLogger<ItemPackageRoleDataStore>());


        /// <summary>
        /// Endpoint is set on whatever the delegate returns before the client is handed to the
        /// store.
        /// </summary>
        private ISitecoreApiClient CreateApiClient()
        {
            var apiClient = _apiClientFactory.Invoke();
            apiClient.Endpoint = _endpointConfiguration;
            return apiClient;
        }

        /// <summary>
        /// The file and package stores both use this formatter, so their role file names share one
        /// extension.
        /// </summary>
        private static IRoleSerializationFormatter CreateRoleSerializationFormatter()
            => new YamlRoleSerializationFormatter();

    }
}
