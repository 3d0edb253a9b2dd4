using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Publishing.Client.Models;

namespace Sitecore.DevEx.Publishing.Client.Publishing
{
    public interface IContentPublisher
    {
        /// <summary>
        /// Publishes content to a specified Sitecore environment
        /// </summary>
        /// <returns>Number of items processed during the publish operation</returns>
        Task<long> PublishContent(
            EnvironmentConfiguration environmentConfig,
            PublishingOptions publishingOptions,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns the delivery target names known to the environment.
        /// </summary>
        Task<IEnumerable<string>> GetListOfTargetsAsync(EnvironmentConfiguration environmentConfig, CancellationToken cancellationToken = default);
    }
}
