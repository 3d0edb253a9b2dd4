/*
 * Builds, once, the dependency-injection container from which every task here resolves its
 * serialization, publishing and indexing tasks. It registers the build-log logger factory, a
 * file-based configuration manager with caching off, the library's client services, and a named
 * HTTP client with a five-minute timeout and a user agent. Two extension methods register
 * singletons found by assembly and type name.
 */
namespace SYMENIA.BuildComponents
{
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Reflection;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using Sitecore.DevEx;
    using Sitecore.DevEx.Client;
    using Sitecore.DevEx.Configuration;
    using Sitecore.DevEx.Configuration.Models;
    using Sitecore.DevEx.Core.Client;
    using Sitecore.DevEx.Extensibility.Indexing.Tasks;
    using Sitecore.DevEx.Extensibility.Publishing.Tasks;
    using Sitecore.DevEx.Extensibility.Serialization.Tasks;
    using Sitecore.DevEx.Publishing.Client;
    using Sitecore.DevEx.Serialization.Client;
    using Sitecore.DevEx.Serialization.Roles.Client;
    using Sitecore.DevEx.Telemetry;
    using SYMENIA.BuildComponents.Logging;

    internal static class Services
    {
        /// <summary>
        /// The default Lazy is thread-safe, so concurrent first accesses build the container only
        /// once; later tasks in the same process reuse it and its singletons.
        /// </summary>
        private static Lazy<IServiceProvider> _container = new Lazy<IServiceProvider>(() => { return InitializeContainer(); });

        public static IServiceProvider Container => _container.Value;

        private static IServiceProvider InitializeContainer()
        {
            IServiceCollection serviceCollection = new ServiceCollection();

            // The user agent carries the name and version of the serialization client assembly,
            // which the API client also sends as the client version.
            var clientAssemblyName = typeof(ServiceCollectionExtensions).Assembly.GetName();

            // The log factory goes first: the parts' registration methods use TryAdd and keep it.
            // Telemetry is written to the build log at low importance.
            serviceCollection = serviceCollection
                .AddSingleton<ILoggerFactory, BuildTaskLoggerFactory>()
                // Read afresh each time: one MSBuild node builds many projects, each with its own sitecore.json.
                .AddSingleton(provider => ActivatorUtilities.CreateInstance<FilesystemConfigurationManager>(provider)
                    .SetConfigurationManagerSettings(new RootConfigurationManagerSettings { UseCache = false }))
                .AddSingleton<IConfigurationStorage>(new ConfigurationStorage { Settings = new Settings(), CliAssemblyVersion = clientAssemblyName.Version })
                .AddDevExConfiguration()
                .AddSitecoreApiClient()
                .AddSerialization()
                .AddRoleSerialization()
                .AddPublishing()
                .AddLoggerTelemetryClient()
                .AddSingleton<SyncTask>()
                .AddSingleton<PackageCreateTask>()
                .AddSingleton<PublishTask>()
                .AddSingleton<PopulateSchemaTask>()
                .AddSingleton<RebuildIndexTask>();

            // Built once and added to the default headers of every client created under this name.
            var userAgent = new ProductInfoHeaderValue(clientAssemblyName.Name, clientAssemblyName.Version.ToString());
            serviceCollection
                .AddHttpClient("SYMENIA.Build", client =>
                {
                    client.Timeout = TimeSpan.FromMinutes(5);
                    client.DefaultRequestHeaders.UserAgent.Add(userAgent);
                })
                .ConfigurePrimaryHttpMessageHandler(config => new CompressionAwareHttpClientHandler());

            // Building the provider does not create the type-registered singletons; each is
            // created on its first resolution.
            return serviceCollection.BuildServiceProvider();
        }

        /// <summary>
        /// Registers the type named serviceClassName in assembly assemblyName as the singleton
        /// implementation of TService. The type name must be namespace-qualified, and a missing
        /// type throws an ApplicationException naming both.
        /// </summary>
        public static IServiceCollection AddSingletonUsingReflection<TService>(this IServiceCollection serviceCollection, string assemblyName, string serviceClassName)
        {
            var assembly = Assembly.Load(assemblyName);
            if (assembly == null)
            {
                throw new ApplicationException($"Could not load assembly {assemblyName} to register service {typeof(TService).FullName}");
            }

            // GetType with one argument returns null instead of throwing when the type is absent,
            // and the check below relies on that.
            var serviceClass = assembly.GetType(serviceClassName);
            if (serviceClass == null)
            {
                throw new ApplicationException($"Could not load type {serviceClassName} to register service {typeof(TService).FullName}");
            }

            // AddSingleton appends, so if TService is registered again, the later registration is
            // the one a single GetService returns.
            serviceCollection.AddSingleton(typeof(TService), serviceClass);

            return serviceCollection;
        }

        /// <summary>
        /// Same lookup, but the found type is registered as its own service, so callers resolve it
        /// by that type rather than by an interface.
        /// </summary>
        public static IServiceCollection AddSingletonUsingReflection(this IServiceCollection serviceCollection, string assemblyName, string serviceClassName)
        {
            var assembly = Assembly.Load(assemblyName);
            if (assembly == null)
            {
                throw new ApplicationException($"Could not load assembly {assemblyName} to register service {serviceClassName}");
            }

            var serviceClass = assembly.GetType(serviceClassName);

            if (serviceClass == null)
            {
                throw new ApplicationException($"Could not load type {serviceClassName} to register service");
            }

            serviceCollection.AddSingleton(serviceClass);

            return serviceCollection;
        }
    }
}
