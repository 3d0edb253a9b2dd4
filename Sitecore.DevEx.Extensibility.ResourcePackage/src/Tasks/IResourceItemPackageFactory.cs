/*
 * Abstracts building a ResourceItemPackage for one named database from the shared package-creation
 * options.
 */
using Sitecore.DevEx.ResourcePackage.Client.Package;

namespace Sitecore.DevEx.Extensibility.ResourcePackage.Tasks
{
    public interface IResourceItemPackageFactory
    {
        ResourceItemPackage GetItemPackage(PackageCreateTaskOptionsBase options, string databaseName);
    }
}
