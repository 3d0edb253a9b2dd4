using Microsoft.Extensions.DependencyInjection;
using SYMENIA.VSIX.Contracts;
using Sitecore.DevEx.Serialization.Client;
using System;

namespace SYMENIA.VSIX.Serivces
{
    /// <summary>
    /// Creates one service per configuration root, with all other dependencies resolved from the
    /// shared container.
    /// </summary>
    public class SYMENIAServiceFactory
    {
        private IServiceProvider _container;

        public  SYMENIAServiceFactory(IServiceProvider container)
        {
            _container = container;
        }

        /// <summary>
        /// GetRequiredService throws if any dependency is unregistered, and each call creates a new
        /// service instance that the caller must dispose.
        /// </summary>
        public ISVSService CreateSICService(string sitecoreConfigRootPath)
        {
            return new SYMENIAService(sitecoreConfigRootPath, _container.GetRequiredService<Microsoft.Extensions.Logging.ILoggerFactory>(),
                _container.GetRequiredService<Sitecore.DevEx.Configuration.IRootConfigurationManager>(),
                _container.GetRequiredService<Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration.ISerializationModuleConfigurationManager>(),
                _container.GetRequiredService<ITreeSyncOperationFactory>(),
                _container.GetRequiredService<SYMENIA.PermissiveParser.Contracts.ISVSConfigurationParser<SYMENIA.VSIX.PermissiveParser.Models.VSIXRootConfig>>(),
                _container.GetRequiredService<Sitecore.DevEx.Configuration.IExternalPackageResolver>(),
                _container.GetRequiredService<Sitecore.DevEx.Extensibility.Serialization.Tasks.WatchTask>());
        }
    }
}
