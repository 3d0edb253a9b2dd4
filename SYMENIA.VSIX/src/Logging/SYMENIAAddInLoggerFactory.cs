/*
 * Hands out loggers by category name, caching one per category under a lock. Most categories share
 * one static OutputWindowLogger, created lazily on the UI thread. The filesystem validator
 * category gets its own ValidationTaskLogger per factory instead. Added providers are ignored.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Generic;
using Task = System.Threading.Tasks.Task;

namespace SYMENIA.VSIX.Logging
{
    internal class SYMENIAAddInLoggerFactory : ILoggerFactory
    {
        SYMENIA.VSIX.Contracts.IVSIXService _vsixServices;
        /// <summary>
        /// Static, so every factory instance shares one output-window logger.
        /// </summary>
        private static OutputWindowLogger _outputWindowLogger;
        Dictionary<string, ILogger> _loggers = new Dictionary<string, ILogger>();
        private object _loggersLock = new object();

        public SYMENIAAddInLoggerFactory(SYMENIA.VSIX.Contracts.IVSIXService vsixServices)
        {
            _vsixServices = vsixServices;
        }

        public void AddProvider(ILoggerProvider provider)
        {
        }

        public ILogger CreateLogger(string categoryName)
        {
            ILogger logger;
            // The validator category skips this, since it never uses the shared logger.
            if (_outputWindowLogger == null && categoryName != "Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Validation.FilesystemValidator")
            {
                // Creating the logger needs the UI thread. This waits for the UI thread
                // before the lock is taken.
                ThreadHelper.JoinableTaskFactory.Run(async () =>
                {
                    await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                    // Checked again after the switch, because another caller may have created it
                    // while this one waited for the UI thread.
                    if (_outputWindowLogger == null)
                    {
                        _outputWindowLogger = new OutputWindowLogger(_vsixServices);
                    }
                });
            }

            lock (_loggersLock)
            {
                // A category's first logger is kept, so a cached ValidationTaskLogger keeps
                // gathering Messages from every caller of that category.
                if (_loggers.TryGetValue(categoryName, out logger))
                {
                    return logger;
                }

                if (categoryName == "Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Validation.FilesystemValidator")
                {
                    logger = new ValidationTaskLogger(_vsixServices);
                }
                else
                {
                    logger = _outputWindowLogger;
                }

                _loggers.Add(categoryName, logger);
            }

            return logger;
        }

        public void Dispose()
        {
        }
    }
}
