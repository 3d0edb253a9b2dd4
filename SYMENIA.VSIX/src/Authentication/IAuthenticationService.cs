using Sitecore.DevEx.Client.Tasks;
using System.Threading.Tasks;

namespace SYMENIA.VSIX.Authentication
{
    /// <summary>
    /// Signs in to configured environments.
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// Authenticate an environment
        /// </summary>
        /// <param name="endpoint"></param>
        /// <returns></returns>
        Task AuthenticateEnvironmentAsync(string endpoint);

        /// <summary>
        /// Authenticate an environment
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        Task AuthenticateEnvironmentAsync(LoginTaskOptions options);
    }
}
