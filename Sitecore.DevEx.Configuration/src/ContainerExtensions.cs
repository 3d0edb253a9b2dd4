/*
 * Registers the configuration services with a dependency injection container.
 * AddDevExConfigurationSchemas registers the authentication, host validation, environment and
 * serialization services. It then calls AddDevExInitialConfiguration for the NuGet, JSON reading
 * and plugin validation services, and adds the two public JSON schemas last. Most registrations
 * use TryAdd, so a service type the caller has already registered keeps its implementation. The
 * schema helpers use plain AddSingleton, so several implementations build up under one interface.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration.Authentication;
using Sitecore.DevEx.Configuration.Authentication.Clients;
using Sitecore.DevEx.Configuration.NugetApiClient;
using Sitecore.DevEx.Configuration.Services;
using Sitecore.DevEx.Configuration.Services.Interfaces;
using Sitecore.DevEx.Configuration.Validation;
using Sitecore.DevEx.Configuration.Validation.Interfaces;
using Sitecore.DevEx.JsonSettings;

namespace Sitecore.DevEx.Configuration
{
  public static class ContainerExtensions
  {
    public static IServiceCollection AddDevExConfigurationSchemas(this IServiceCollection serviceCollection)
    {
      // PublicJsonSchemaManager is registered only under its concrete type, so consumers must ask
      // for that class rather than an interface.
      serviceCollection.TryAddSingleton<PublicJsonSchemaManager>();

      // The factories are singletons shared for the container's lifetime, while the concrete
      // providers registered beside them are transient, so each resolution builds a new provider.
      serviceCollection.TryAddSingleton<IAuthenticationProviderFactory, AuthenticationProviderFactory>();
      serviceCollection.TryAddTransient<ClientCredentialsAuthenticationProvider>();

      serviceCollection.TryAddSingleton<IDiscoveryClientFactory, DiscoveryClientFactory>();
      serviceCollection.TryAddSingleton<ITokenClientFactory, TokenClientFactory>();
      serviceCollection.TryAddTransient<DeviceAuthorizationProvider>();

      serviceCollection.TryAddSingleton<IUriHostValidationService, UriHostValidationService>();

      serviceCollection.TryAddTransient<IEnvironmentConfigurationProvider, EnvironmentConfigurationProvider>();

      SetSerialization(serviceCollection);

      // Hosts that use the full setup get the NuGet and plugin services as well; because those are
      // TryAdd calls, an earlier separate call to AddDevExInitialConfiguration is harmless.
      AddDevExInitialConfiguration(serviceCollection);

      // These are not TryAdd calls, so calling this method twice registers each schema twice.
      return serviceCollection
        .AddPublicJsonSchema<Models.RootConfigurationFile>()
        .AddPublicJsonSchema<Models.UserConfiguration>();
    }

    public static IServiceCollection AddDevExInitialConfiguration(this IServiceCollection serviceCollection)
    {
      serviceCollection.TryAddSingleton<INugetResolver, NugetApiResolver>();
      serviceCollection.TryAddSingleton<IPackageExtractor, PackageExtractor>();
      serviceCollection.TryAddSingleton<IPackagePathResolverFactory, PackagePathResolverFactory>();
      serviceCollection.TryAddSingleton<INugetHelper, NugetHelper>();

      // The service type comes from the lambda's return type, ILogger<NugetApiResolver>, and
      // resolving it needs an ILoggerFactory registration made elsewhere.
      serviceCollection.TryAddSingleton(t => t.GetService<Microsoft.Extensions.Logging.ILoggerFactory>().CreateLogger<NugetApiResolver>());
      serviceCollection.TryAddSingleton<IJsonConfigurationReader, JsonConfigurationReader>();

      serviceCollection.TryAddSingleton<IPluginValidator, PluginValidator>();
      serviceCollection.TryAddTransient<IModuleGlobResolver, ModuleGlobResolver>();

      return serviceCollection;
    }

    private static void SetSerialization(IServiceCollection serviceCollection)
    {
      serviceCollection.TryAddTransient<ISerializer<Newtonsoft.Json.JsonSerializerSettings, Newtonsoft.Json.JsonConverter>, Serializer>();
      serviceCollection.TryAddTransient<IJsonConfigurationStrategyFactory<Newtonsoft.Json.JsonSerializerSettings, Newtonsoft.Json.JsonConverter>, JsonConfigurationStrategyFactory>();
      serviceCollection.TryAddTransient<IJsonSettingsProvider<Newtonsoft.Json.JsonSerializerSettings, Newtonsoft.Json.JsonConverter>, JsonSettingsProvider>();

    }
    /// <summary>
    /// Each call adds another IPublicJsonSchema registration, and consumers can resolve all of them
    /// together as IEnumerable&lt;IPublicJsonSchema&gt;.
    /// </summary>
    public static IServiceCollection AddPublicJsonSchema<T>(this IServiceCollection serviceCollection) where T : class, IPublicJsonSchema
      => serviceCollection.AddSingleton<IPublicJsonSchema, T>();

    public static IServiceCollection AddModuleFileJsonSchemaPart<T>(this IServiceCollection serviceCollection) where T : class, IModuleFileJsonSchemaPart
      => serviceCollection.AddSingleton<IModuleFileJsonSchemaPart, T>();
  }
}
