using Newtonsoft.Json.Linq;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Extensibility.Serialization.Tasks;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;
using SYMENIA.VSIX.Configuration.Models;
using SYMENIA.VSIX.Models;
using SYMENIA.VSIX.PermissiveParser.Models;
using System;
using SyncTaskOptions = SYMENIA.VSIX.Models.SyncTaskOptions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SYMENIA.VSIX.Contracts
{
    /// <summary>
    /// Interface for a service that mitigates any activity between the VS plugin and serialization framework.
    /// </summary>
    public interface ISVSService: IDisposable
    {
        /// <summary>
        /// Gets the configuration from the local state of files.
        /// </summary>
        /// <param name="getSerializationConfiguration">If true, maps to the serialization configurations once they have been refactored into their own files.</param>
        /// <returns>SYMENIA root configuration</returns>
        Task<SYMENIAConfiguration> GetConfigurationAsync(bool getSerializationConfiguration = false);

        /// <summary>
        /// Writes Module configuration file parsed or built by the VS plugin
        /// </summary>
        void WriteModuleConfiguration(VSIXModuleConfig module);
        
        /// <summary>
        /// Writes a root configuration file.
        /// </summary>
        Task WriteRootConfigurationAsync(RootConfiguration root);

        /// <summary>
        /// Discovers sync commands to be executed by dependencies.
        /// </summary>
        Task<IEnumerable<ExecutableCommandBuilderResult>> DiscoverSyncCommandsAsync(SyncTaskOptions options);

        /// <summary>
        /// Excutes the commands prepared by the task.
        /// </summary>
        Task ExecuteCommandsAsync(TreeSyncOperation operation, IEnumerable<IItemCommand> commands);

        /// <summary>
        /// Validates the instance configuration against SAS.
        /// </summary>
        Task<List<string>> ValidateInstanceConfigurationAsync();

        /// <summary>
        /// Calls the refresh process in the state file (if files have changed). Then calls the authentication process.
        /// </summary>
        /// <param name="environmentName">The environment being authenticated with.</param>
        Task AuthenticateEnvironmentAsync(string environmentName);
        
        /// <summary>
        /// Validates the serialization configuration agains SAS.
        /// </summary>
        Task<bool> ValidateSerializationConfigurationAsync(ValidateTaskOptions options);

        /// <summary>
        /// Event notifying the cache service has been disposed.
        /// </summary>
        event EventHandler ServiceDisposing;

        /// <summary>
        /// The SICs root path.
        /// </summary>
        string SitecoreConfigurationRootPath { get; }

        /// <summary>
        /// Writes an edited resource object to the file at the given physical path.
        /// </summary>
        void UpdateResource(string physicalPath, JObject updatedResource);
        /// <summary>
        /// Publishes the named environment and returns a list of messages.
        /// </summary>
        Task PublishEnvironmentAsync(string environmentName);
        /// <summary>
        /// Turns background watching on or off; the action is called when the watcher shuts down.
        /// </summary>
        void BackgroundWatch(bool enableWatch, Action watcherShutdown);
    }
}
