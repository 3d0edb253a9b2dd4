/*
 * Contract for an object that runs itself asynchronously, given a role serialization formatter and
 * a logger.
 */
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;

namespace Sitecore.DevEx.Serialization.Roles.Client.Services
{
    public interface ICommandExecutable
    {
        Task ProcessAsync(IRoleSerializationFormatter formatter, ILogger logger);
    }
}
