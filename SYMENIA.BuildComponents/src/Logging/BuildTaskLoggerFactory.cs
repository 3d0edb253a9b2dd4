/*
 * Hands the same BuildTaskLogger out for every category. SetTaskLoggingHelper creates it on first
 * use and afterwards only rebinds it to the current task's log; providers are ignored.
 */
namespace SYMENIA.BuildComponents.Logging
{
    using Microsoft.Build.Utilities;
    using Microsoft.Extensions.Logging;

    internal class BuildTaskLoggerFactory : ILoggerFactory
    {
        private BuildTaskLogger _buildTaskLogger;

        public void AddProvider(ILoggerProvider provider)
        {
        }

        /// <summary>
        /// Returns null until SetTaskLoggingHelper has run.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => _buildTaskLogger;

        public void Dispose()
        {
        }

        internal BuildTaskLogger SetTaskLoggingHelper(TaskLoggingHelper log)
        {
            if (_buildTaskLogger == null)
            {
                _buildTaskLogger = new BuildTaskLogger(log);
            }
            else
            {
                _buildTaskLogger.UpdateTaskLoggingHelper(log);
            }

            return _buildTaskLogger;
        }
    }
}
