/*
 * Asynchronously connects to an environment described by connect task options, returning a boolean
 * result.
 */
using System.Threading.Tasks;
using Sitecore.DevEx.Client.Tasks;

namespace Sitecore.DevEx.Client.Services
{
    public interface IReferenceEnvironmentService
    {
        Task<bool> ConnectToEnvironment(ConnectTaskOptions options);
    }
}
