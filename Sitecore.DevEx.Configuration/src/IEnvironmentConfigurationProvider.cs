/*
 * Returns the named environment's configuration, resolved relative to a current directory.
 */
using System.Threading.Tasks;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Configuration
{
  public interface IEnvironmentConfigurationProvider
  {
    Task<EnvironmentConfiguration> GetEnvironmentConfigurationAsync(string currentDirectory, string environmentName);
  }
}
