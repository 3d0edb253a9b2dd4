// Stand-in for MPF for Projects' ProjectFactory: only the members the extension's project factory calls.
using Microsoft.VisualStudio.Shell;

namespace Microsoft.VisualStudio.Project
{
    public abstract class ProjectFactory
    {
        protected ProjectFactory(Package package)
        {
            Package = package;
        }

        protected Package Package { get; }

        protected abstract ProjectNode CreateProject();
    }
}
