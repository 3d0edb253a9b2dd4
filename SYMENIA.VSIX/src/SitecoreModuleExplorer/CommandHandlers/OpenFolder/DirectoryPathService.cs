/*
 * Wraps System.IO path and directory calls behind IDirectoryPathService, so callers depend on the
 * interface instead of static file system calls.
 */
using System.IO;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers.OpenFolder
{
    public class DirectoryPathService : IDirectoryPathService
    {
        public string Combine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        /// <summary>
        /// Returns null for a null or root path, and an empty string when the path has no directory
        /// part.
        /// </summary>
        public string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public bool IsDirectoryExists(string path)
        {
            return Directory.Exists(path);
        }
    }
}
