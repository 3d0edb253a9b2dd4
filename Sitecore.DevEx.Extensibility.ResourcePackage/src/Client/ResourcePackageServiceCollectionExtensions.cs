/*
 * Registers the sync-operation factory as a singleton with TryAddSingleton, so an implementation
 * of the interface registered before this call is kept, and returns the collection for chaining.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Sitecore.DevEx.ResourcePackage.Client
{
    public static class ResourcePackageServiceCollectionExtensions
    {
        /// <summary>
        /// The resource package services; a registration made earlier stays.
        /// </summary>
        public static IServiceCollection AddResourcePackage(this IServiceCollection serviceCollection)
        {
            serviceCollection.TryAddSingleton<IResourcePackageTreeSyncOperationsFactory, ResourcePackageTreeSyncOperationsFactory>();
            return serviceCollection;
        }
    }
}
