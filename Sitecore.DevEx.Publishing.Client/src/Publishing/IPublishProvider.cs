using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Publishing.Client.Models;

namespace Sitecore.DevEx.Publishing.Client.Publishing
{
    /// <summary>
    /// Sends the management API requests. Implementations set the client endpoint from the
    /// configuration on every call.
    /// </summary>
    public interface IPublishProvider
    {
        /// <returns>PublishingStatus object to be updated on each subsequent call</returns>
        Task<PublishingStatus> BeginPublish(
            EnvironmentConfiguration environmentConfig,
            PublishingOptions publishingOptions,
            string target,
            CancellationToken cancellationToken);

        /// <param name="publishId">Publish ID to pull status on</param>
        /// <returns>Updated publish status object</returns>
        Task<PublishingStatus> CheckPublishStatus(
            EnvironmentConfiguration environmentConfig,
            string publishId,
            CancellationToken cancellationToken);

        /// <summary>
        /// The content publisher calls this to name the first target when none was given.
        /// </summary>
        Task<IEnumerable<string>> GetListOfTargetsAsync(EnvironmentConfiguration environmentConfig, CancellationToken cancellationToken = default);
    }
}
