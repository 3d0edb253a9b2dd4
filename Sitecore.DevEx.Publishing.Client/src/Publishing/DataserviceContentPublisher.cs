/*
 * Publishes content by starting one publish per requested target, polling each until it completes
 * and adding up the processed item counts. The public PublishContent fans out over the targets to
 * the private overload. That overload calls BeginPublish once, then CheckPublishStatus every 750
 * ms with the returned ID. Listing targets is passed straight through to the provider.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Publishing.Client.Models;

namespace Sitecore.DevEx.Publishing.Client.Publishing
{
    internal class DataserviceContentPublisher : IContentPublisher
    {
        private const string _defaultPublishTarget = "Default Target";

        private readonly IPublishProvider _publishProvider;
        private readonly ILogger _logger;

        public DataserviceContentPublisher(
            ILoggerFactory loggerFactory,
            IPublishProvider publishProvider)
        {
            _publishProvider = publishProvider;
            _logger = loggerFactory.CreateLogger<DataserviceContentPublisher>();
        }

        public async Task<long> PublishContent(
            EnvironmentConfiguration environmentConfig,
            PublishingOptions publishingOptions,
            CancellationToken cancellationToken = default)
        {
            List<Task<long>> tasks = new();

            // With Targets null or empty, a single publish is started with a null target.
            if (publishingOptions.Targets != null && publishingOptions.Targets.Any())
            {
                tasks.AddRange(publishingOptions.Targets.Select(target => PublishContent(environmentConfig, publishingOptions, target, cancellationToken)));
            }
            else
            {
                tasks.Add(PublishContent(environmentConfig, publishingOptions, null, cancellationToken));
            }

            // The per-target publishes run at the same time, and WhenAll throws if any of them
            // fails. For example, two targets that process 10 and 5 items return 15.
            return (await Task.WhenAll(tasks)).Sum();
        }

        private async Task<long> PublishContent(
            EnvironmentConfiguration environmentConfig,
            PublishingOptions publishingOptions,
            string target = null,
            CancellationToken cancellationToken = default)
        {
            PublishingStatus status = await _publishProvider.BeginPublish(environmentConfig, publishingOptions, target, cancellationToken);

            // Here the target only affects log messages, because the publish has already been
            // started with a null target.
            if (target == null)
            {
                var targets = await GetListOfTargetsAsync(environmentConfig, cancellationToken);
                target = targets?.FirstOrDefault();
            }

            _logger.LogInformation("Publish to [" + (target ?? _defaultPublishTarget) + "] started...");

            // The loop ends only on Completed, while NotFound and Failed throw. Any other state,
            // such as Running, waits 750 ms and queries again by status ID. Cancelling during the
            // delay throws instead of returning a count.
            while (status.StateCode != PublishingState.Completed)
            {
                if (status.StateCode == PublishingState.NotFound)
                {
                    throw new PublishFailedException("Publish identifier was not found. This is likely caused by the service being restarted during a publish.\nPlease verify the status of the environment and re-issue the publish request.");
                }

                if (status.StateCode == PublishingState.Failed)
                {
                    throw new PublishFailedException("Publish to [" + (target ?? _defaultPublishTarget) + "] failed.");
                }

                _logger.LogTrace($"Checking publish status. State: {status.StateCode}");
                await Task.Delay(750, cancellationToken);
                status = await _publishProvider.CheckPublishStatus(environmentConfig, status.ID, cancellationToken);
            }

            _logger.LogInformation("Publish to [" + (target ?? _defaultPublishTarget) + "] Complete");

            // The count comes from the last status, the one that reported Completed.
            return status.ProcessedCount;
        }

        public Task<IEnumerable<string>> GetListOfTargetsAsync(EnvironmentConfiguration environmentConfig, CancellationToken cancellationToken = default)
        {
            return _publishProvider.GetListOfTargetsAsync(environmentConfig, cancellationToken);
        }
    }
}
