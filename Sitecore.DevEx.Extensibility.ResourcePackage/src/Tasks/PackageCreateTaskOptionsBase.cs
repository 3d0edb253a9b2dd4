/*
 * Settings common to both create tasks: config path, output package path, overwrite flag and
 * cancellation token, plus the package extension.
 */
using Sitecore.DevEx.Client.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
namespace Sitecore.DevEx.Extensibility.ResourcePackage.Tasks
{
    public abstract class PackageCreateTaskOptionsBase : TaskOptionsBase
    {
        protected const string _extension = ".dat";
        public string Config { get; set; }
        public string Output { get; set; }
        [ExcludeFromCodeCoverage]
        public bool Overwrite { get; set; }
        [ExcludeFromCodeCoverage]
        public CancellationToken CancellationToken { get; set; }
    }
}
