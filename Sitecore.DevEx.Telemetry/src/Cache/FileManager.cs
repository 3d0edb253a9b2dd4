/*
 * Passes each call straight to System.IO File and Directory. Exist checks only files, and
 * CreateDirectory returns normally when the directory already exists.
 */
using System.IO;
using Sitecore.DevEx.Telemetry.Cache.Abstraction;

namespace Sitecore.DevEx.Telemetry.Cache
{
    internal class FileManager : IFileManager
    {
        public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);

        public string ReadAllText(string path) => File.ReadAllText(path);

        public bool Exist(string path) => File.Exists(path);

        public DirectoryInfo CreateDirectory(string path) => Directory.CreateDirectory(path);
    }
}
