/*
 * Registers the configuration, file, package, reference-environment, assembly and system-info
 * services on a service collection. There are two entry points: a full set and a smaller initial
 * set. Both use TryAdd, so a registration that is already present is kept, and calling either
 * method twice adds nothing new.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Sitecore.DevEx.Client.Abstractions;
using Sitecore.DevEx.Client.Services;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Client
{
    public static class ContainerExtensions
    {
        public static IServiceCollection AddDevExConfiguration(this IServiceCollection serviceCollection)
        {
            // RootConfiguration is registered as its own concrete type with one instance per
            // container. ISystemInfoService is the only transient registration here, so each
            // resolution gets a new instance.
            serviceCollection.TryAddSingleton<RootConfiguration>();
            serviceCollection.TryAddSingleton<IRootConfigurationManager, FilesystemConfigurationManager>();
            serviceCollection.TryAddSingleton<IExternalPackageResolver, ExternalPackageResolver>();
            serviceCollection.TryAddSingleton<IFileProvider, PhysicalFileProvider>();
            serviceCollection.TryAddSingleton<IReferenceEnvironmentService, ReferenceEnvironmentService>();
            serviceCollection.TryAddSingleton<IAssemblyService, AssemblyService>();
            serviceCollection.TryAddTransient<ISystemInfoService, SystemInfoService>();
            return serviceCollection.AddDevExConfigurationSchemas();
        }

        public static IServiceCollection AddInitialConfiguration(this IServiceCollection serviceCollection)
        {
            // These three registrations are shared with AddDevExConfiguration; because of TryAdd,
            // calling both methods in any order registers each service once.
            serviceCollection.TryAddSingleton<IExternalPackageResolver, ExternalPackageResolver>();
            serviceCollection.TryAddSingleton<IFileProvider, PhysicalFileProvider>();
            serviceCollection.TryAddSingleton<IReferenceEnvironmentService, ReferenceEnvironmentService>();
            return serviceCollection.AddDevExInitialConfiguration();
        }
    }
}
