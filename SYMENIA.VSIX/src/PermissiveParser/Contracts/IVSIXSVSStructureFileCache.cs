using Newtonsoft.Json.Linq;
using SYMENIA.PermissiveParser.Contracts;
using SYMENIA.PermissiveParser.Models;
using EnvDTE80;
using SYMENIA.VSIX.PermissiveParser.Events;

namespace SYMENIA.VSIX.PermissiveParser.Contracts
{
    /// <summary>
    /// Sitecore Configuration File Cache that is VS Automation aware.
    /// </summary>
    public interface IVSIXSVSStructureFileCache : ISVSStructureFileCache
    {
        /// <summary>
        /// Event triggered when a file is deleted.
        /// </summary>
        event FileDeletedEventHandler FileDeleted;

        /// <summary>
        /// Refreshes the files in the cache.
        /// </summary>
        void RefreshFile(string filePath);

        /// <summary>
        /// Watches a serialization directory for file changes.
        /// </summary>
        void WatchSerializedFileDirectory(string directoryPath, System.Action<string> changeAction);

        /// <summary>
        /// Unwatches a serialization directory for file changes.
        /// </summary>
        void UnWatchSerializedFileDirectory(string directoryPath);

        /// <summary>
        /// Unwatches all serialization directories for file changes.
        /// </summary>
        void UnWatchAllSerializationDirectories();
    }
}
