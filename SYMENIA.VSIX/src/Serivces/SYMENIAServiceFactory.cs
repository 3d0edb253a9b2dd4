using Microsoft.Extensions.DependencyInjection;
using SYMENIA.VSIX.Contracts;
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
        /// Creation throws if any dependency is unregistered, and each call creates a new service
        /// instance that the caller must dispose.
        /// </summary>
        public ISVSService CreateSICService(string sitecoreConfigRootPath)
        {
            return ActivatorUtilities.CreateInstance<SYMENIA.VSIX.Services.SYMENIAService>(_container, sitecoreConfigRootPath);
        }
    }
}
