using System.IO;
using System.Net.Http;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Telemetry.Cache;
using Sitecore.DevEx.Telemetry.Cache.Abstraction;
using Sitecore.DevEx.Telemetry.Client;
using Sitecore.DevEx.Telemetry.Client.Abstractions;
using Sitecore.DevEx.Telemetry.Services;

namespace Sitecore.DevEx.Telemetry
{
    /// <summary>
    /// Extension methods to support instantiation of clients.
    /// </summary>
    public static class ContainerExtensions
    {
        private const string _cdpSettingsFileName = "cdp.config.json";

        /// <summary>
        /// Registers Sitecore CDP telemetry based on the configuration from cdp.config.json file.
        /// </summary>
        /// <param name="serviceCollection">Service collection instance.</param>
        /// <param name="channel">CDP Channel.</param>
        /// <returns>A service collection that can be used to construct an instance of <see cref="IServiceProvider"/>.</returns>
        public static IServiceCollection AddSitecoreCdpTelemetryClient(this IServiceCollection serviceCollection, string channel)
        {
            // The settings file in the current directory takes precedence; otherwise it is read
            // from the directory of this assembly.
            var appConfigDirectoryPath = File.Exists(_cdpSettingsFileName) ? Directory.GetCurrentDirectory() : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // AddJsonFile is not optional here, so a missing cdp.config.json throws when this
            // method is called, not when a client is resolved.
            var cdpConfigurations = new ConfigurationBuilder().SetBasePath(appConfigDirectoryPath).AddJsonFile(_cdpSettingsFileName).Build();
            // Settings are bound once at registration, and every client built later shares this
            // instance.
            var cdpSettings = cdpConfigurations.Get<CdpSettings>();

            // The cache and the notification service share one file-backed cache, so the visitor
            // id and the notice flag live in the same file.
            serviceCollection.AddSingleton<IFileManager, FileManager>();
            serviceCollection.AddSingleton<IDictionaryCache, FileBasedDictionaryCache>();
            serviceCollection.AddSingleton<ITelemetryNotificationService, TelemetryNotificationService>();

            // The channel and settings are captured by this factory, which runs once when the
            // client is first resolved.
            serviceCollection.AddSingleton<ITelemetryClient>(provider =>
                new SitecoreCdpTelemetryClient(
                    provider.GetRequiredService<IHttpClientFactory>(),
                    provider.GetRequiredService<IDictionaryCache>(),
                    cdpSettings,
                    channel
            ));

            // Registers the IHttpClientFactory that the client factory above requires.
            serviceCollection.AddHttpClient();
            return serviceCollection;
        }

        /// <summary>
        /// Registers telemetry logger to print the collected telemetry data into standard output.
        /// </summary>
        /// <param name="serviceCollection">Service collection instance.</param>
        /// <param name="logLevel">The logging level.</param>
        /// <returns>A service collection that can be used to construct an instance of <see cref="IServiceProvider"/>.</returns>
        public static IServiceCollection AddLoggerTelemetryClient(this IServiceCollection serviceCollection, LogLevel logLevel = LogLevel.Trace)
        {
            // Registering this after the CDP client overrides it, because the last singleton
            // registration for ITelemetryClient wins on resolution.
            serviceCollection.AddSingleton<ITelemetryClient>(provider =>
                new LoggerTelemetryClient(
                    provider.GetRequiredService<ILoggerFactory>(),
                    logLevel
            ));

            return serviceCollection;
        }
    }
}
