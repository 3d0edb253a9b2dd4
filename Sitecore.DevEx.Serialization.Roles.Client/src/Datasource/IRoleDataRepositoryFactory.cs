/*
 * Contract for creating role data stores in three ways: one takes no arguments, one reads the
 * filesystem from root and module configurations, and one reads an item package using those same
 * configurations plus the package.
 */
using System.Collections.Generic;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Serialization.Roles.Client.Query;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Package;

namespace Sitecore.DevEx.Serialization.Roles.Client.Datasource
{
    public interface IRoleDataRepositoryFactory
    {
        IRoleDataStore CreateRoleDataStore();

        IRoleDataStore CreateFilesystemRoleDataStore(RootConfiguration rootConfiguration, IReadOnlyList<SerializationModuleConfiguration> moduleConfigurations);

        IRoleDataStore CreateItemPackageRoleDataStore(RootConfiguration rootConfiguration, IReadOnlyList<SerializationModuleConfiguration> moduleConfigurations, IItemPackage itemPackage);
    }
}
