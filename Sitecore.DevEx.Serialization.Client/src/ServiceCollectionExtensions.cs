/*
 * Registers the serialization engine's default implementations through TryAdd calls, so an
 * implementation registered before AddSerialization runs is kept.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Core.Client.GraphQl;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting.Yaml;

namespace Sitecore.DevEx.Serialization.Client
{
  public static class ServiceCollectionExtensions
  {
    /// <summary>
    /// The serialization engine's services; a registration made earlier stays.
    /// </summary>
    public static IServiceCollection AddSerialization(this IServiceCollection serviceCollection)
    {
      serviceCollection.TryAddSingleton<ISerializationModuleConfigurationManager, FilesystemSerializationModuleConfigurationManager>();
      serviceCollection.TryAddSingleton<ITreeSyncOperationFactory, TreeSyncOperationFactory>();
      serviceCollection.TryAddSingleton<ISerializationFormatter, YamlSerializationFormatter>();
      serviceCollection.TryAddTransient<IModuleGuard, ModuleGuard>();
      // Registers a factory rather than a client. Each call of the factory resolves
      // ISitecoreApiClient from the container again, and whether that gives a new instance depends
      // on how the client is registered.
      serviceCollection.TryAddSingleton<Func<ISitecoreApiClient>>(container => () => container.GetRequiredService<ISitecoreApiClient>());
      return serviceCollection;
    }
  }
}
