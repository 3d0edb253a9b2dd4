/*
 * Plain data holder for a created package's database, name, directory, processed node count,
 * elapsed milliseconds and success flag, with no behavior.
 */
using System.IO;

namespace Sitecore.DevEx.Extensibility.ResourcePackage.Models
{
    class RecoursePackageCreatedResult
    {
        public string DataBase { get; set; }
        public string Name { get; set; }
        public DirectoryInfo Directory { get; set; }
        public long NodesProcessed { get; set; }
        public long ElapsedMilliseconds { get; set; }
        public bool Seccess { get; set; }
    }

}
