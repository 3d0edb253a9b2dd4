/*
 * Registers the Sitecore API and scopes clients, the JSON serialization services, and one named
 * HttpClient. That client gets a five-minute timeout, a User-Agent taken from this assembly's name
 * and version, and a compression-aware primary handler. The TryAdd registrations leave any earlier
 * registration of the same service in place, so a host can register its own implementation first.
 * Two singleton middleware pipelines are also registered, one around the CLI version request guard
 * and one around the response guard. SitecoreApiClient runs the request pipeline on every
 * HttpClient it creates, before sending.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Sitecore.DevEx.Core.Client.GraphQl;
using Sitecore.DevEx.JsonSettings;
using Sitecore.DevEx.Serialization;
using System.Threading.Tasks;
using Microsoft.Extensions.Http;
using Sitecore.DevEx.Core.Client.GraphQl.Middleware;
using Sitecore.DevEx.Core.Client.GraphQl.Processors;
using Sitecore.DevEx.Core.Client.GraphQl.Interfaces;
using Sitecore.DevEx.Core.Client.GraphQl.Scopes;
using System;
using Newtonsoft.Json;

namespace Sitecore.DevEx.Core.Client
{
  [ExcludeFromCodeCoverage]
  public static class ContainerExtensions
  {
    public static IServiceCollection AddSitecoreApiClient(this IServiceCollection serviceCollection)
    {
      serviceCollection.TryAddTransient<ISitecoreApiClient, SitecoreApiClient>();
      serviceCollection.TryAddTransient<IScopesApiClient, ScopesApiClient>();
      SetSerialization(serviceCollection);

      var clientAssembly = typeof(ContainerExtensions).Assembly.GetName();
      // The header value is built once here and captured by the configure delegate, so every
      // client created under this name sends the same User-Agent.
      var userAgent = new ProductInfoHeaderValue(clientAssembly.Name, clientAssembly.Version.ToString());

      serviceCollection.AddHttpClient(SitecoreApiClient.HttpClientName, client =>
        {
          client.Timeout = TimeSpan.FromMinutes(5);
          client.DefaultRequestHeaders.UserAgent.Add(userAgent);
        })
       .ConfigurePrimaryHttpMessageHandler(config => new CompressionAwareHttpClientHandler()); ;
      // Replaces the handler builder for every named client the factory creates; only the client
      // above gets the response middleware.
      serviceCollection.AddTransient<HttpMessageHandlerBuilder, MiddlewareHttpMessageHandlerBuilder>();

      // Registered as transient, but the singleton response middleware below resolves it only
      // once, so in practice one instance lives for the container's lifetime.
      serviceCollection.AddTransient<IProcessable<Task<HttpResponseMessage>>, CliVersionResponseGuardProcessor>();
      serviceCollection.AddSingleton<CliVersionRequestGuardProcessor>();
      serviceCollection.AddSingleton<IHttpMiddleware<HttpClient>>(provider =>
      {
        // Resolved from the same provider, so the middleware holds the one singleton request guard
        // instance.
        var cliVersionComparingProcessor = provider.GetService<CliVersionRequestGuardProcessor>();
        return new HttpMiddleware<HttpClient>().AddProcessor(cliVersionComparingProcessor!);
      });

      serviceCollection.AddSingleton<IHttpMiddleware<Task<HttpResponseMessage>>>(provider =>
      {
        // The response pipeline holds one guard; adding another check means registering it and
        // chaining a second AddProcessor call here.
        var cliVersionComparingProcessor = provider.GetService<IProcessable<Task<HttpResponseMessage>>>();
        return new HttpMiddleware<Task<HttpResponseMessage>>().AddProcessor(cliVersionComparingProcessor!);
      });

      return serviceCollection;
    }

    private static void SetSerialization(IServiceCollection serviceCollection)
    {
      // TryAdd keeps any serializer or settings services registered earlier instead of replacing
      // them.
      serviceCollection.TryAddTransient<ISerializer<JsonSerializerSettings, JsonConverter>, Serializer>();
      serviceCollection.TryAddTransient<IJsonSettingsProvider<JsonSerializerSettings, JsonConverter>, JsonSettingsProvider>();
      serviceCollection.TryAddTransient<IJsonConfigurationStrategyFactory<JsonSerializerSettings, JsonConverter>, JsonConfigurationStrategyFactory>();
    }
  }
}
