using System.Threading;
using System.Threading.Tasks;
using Sitecore.DevEx.Client.Models;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Client.Services
{
    /// <summary>
    /// Describes system information service contract.
    /// </summary>
    public interface ISystemInfoService
    {
        /// <summary>
        /// Returns asynchronously system information from specific instance.
        /// </summary>
        /// <param name="configuration">The instance configuration.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task with <see cref="SystemInfoModel"/>.</returns>
        Task<SystemInfoModel> GetSystemInfoAsync(EnvironmentConfiguration configuration, CancellationToken cancellationToken = default);
    }
}
