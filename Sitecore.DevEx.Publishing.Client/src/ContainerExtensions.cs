/*
 * Registers the publishing services in a dependency injection container so callers can resolve a
 * content publisher that talks to a Sitecore environment.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Sitecore.DevEx.Publishing.Client.Publishing;

namespace Sitecore.DevEx.Publishing.Client
{
    [ExcludeFromCodeCoverage]
    public static class ContainerExtensions
    {
        public static IServiceCollection AddPublishing(this IServiceCollection serviceCollection)
        {
            // TryAdd leaves any earlier registration in place, so a host can register its own
            // implementation before calling this.
            serviceCollection.TryAddTransient<IPublishProvider, PublishProvider>();
            serviceCollection.TryAddTransient<IContentPublisher, DataserviceContentPublisher>();

            return serviceCollection;
        }
    }
}
