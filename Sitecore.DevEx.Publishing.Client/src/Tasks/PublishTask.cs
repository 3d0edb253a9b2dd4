/*
 * Runs one publish from command options. It validates them, resolves the root configuration and
 * the named environment, and asks the content publisher to publish. It then logs the item count
 * and, when the root settings enable telemetry, reports that count. Both configuration lookups use
 * options.Config, so Validate, which requires Config, has to run first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Publishing.Client.Models;
using Sitecore.DevEx.Publishing.Client.Publishing;
using Sitecore.DevEx.Telemetry.Client.Abstractions;

namespace Sitecore.DevEx.Extensibility.Publishing.Tasks
{
    /// <summary>
    /// Publishes the item at the options' path with its descendants to the environment named.
    /// </summary>
    public class PublishTask
    {
        private readonly IRootConfigurationManager _rootConfigurationManager;
        private readonly IContentPublisher _contentPublisher;
        private readonly IEnvironmentConfigurationProvider _environmentConfigurationProvider;
        private readonly ITelemetryClient _telemetryClient;
        private readonly ILogger _logger;

        public PublishTask(
            IRootConfigurationManager rootConfigurationManager,
            ILoggerFactory loggerFactory,
            IContentPublisher contentPublisher,
            IEnvironmentConfigurationProvider environmentConfigurationProvider,
            ITelemetryClient telemetryClient)
        {
            _rootConfigurationManager = rootConfigurationManager ?? throw new ArgumentNullException(nameof(rootConfigurationManager));
            _contentPublisher = contentPublisher ?? throw new ArgumentNullException(nameof(contentPublisher));
            _environmentConfigurationProvider = environmentConfigurationProvider ?? throw new ArgumentNullException(nameof(environmentConfigurationProvider));
            _telemetryClient = telemetryClient ?? throw new ArgumentNullException(nameof(telemetryClient));
            _logger = loggerFactory.CreateLogger<PublishTask>();
        }

        public async Task Execute(PublishTaskOptions options)
        {
            options.Validate();

            // The root configuration is needed here only for its telemetry setting, which is
            // checked after the publish.
            var rootConfiguration = await _rootConfigurationManager.ResolveRootConfiguration(options.Config);
            var environment = await _environmentConfigurationProvider.GetEnvironmentConfigurationAsync(options.Config, options.EnvironmentName);

            // SubItems is fixed to true and the mode to SingleItem, so the item at Path goes out
            // with its descendants. Languages is split on commas and semicolons with empty parts
            // dropped, so "en,,da-DK;" gives en and da-DK, while a null Languages stays null.
            var count = await _contentPublisher.PublishContent(environment, new PublishingOptions
            {
                PathToPublish = options.Path,
                Republish = options.Republish,
                SubItems = true,
                LanguagesToPublish = options.Languages?.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries),
                Targets = options.Targets,
                PublishMode = PublishMode.SingleItem,
            });

            // A null Path is shown as "all items" in the console line.
            _logger.LogConsoleInformation($"Published {options.Path ?? "all items"}: {count} items processed.", ConsoleColor.Green);

            // The count is sent as a string under itemsCount, and only after the publish has
            // completed.
            if (rootConfiguration.Settings.TelemetryEnabled)
            {
                await _telemetryClient.Track("Publish", new Dictionary<string, object> { ["itemsCount"] = count.ToString() });
            }
        }
    }
}
