/*
 * Wraps the file and directory calls the dictionary cache uses, keeping it off System.IO directly.
 */
using System.IO;

namespace Sitecore.DevEx.Telemetry.Cache.Abstraction
{
    internal interface IFileManager
    {
        void WriteAllText(string path, string contents);

        string ReadAllText(string path);

        bool Exist(string path);

        DirectoryInfo CreateDirectory(string path);
    }
}
