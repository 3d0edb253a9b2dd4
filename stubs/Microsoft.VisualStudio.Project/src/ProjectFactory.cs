// Stand-in for MPF for Projects' ProjectFactory: the project factory the package registers (IVsProjectFactory)
// and the members the extension's project factory calls.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Project
{
    public abstract class ProjectFactory : IVsProjectFactory
    {
        protected ProjectFactory(Package package)
        {
            Package = package;
        }

        protected Package Package { get; }

        protected abstract ProjectNode CreateProject();

        public int CanCreateProject(string pszFilename, uint grfCreateFlags, out int pfCanCreate)
        {
            pfCanCreate = File.Exists(pszFilename) ? 1 : 0;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Creates the node over the project file; a new project is first written from the template file.
        /// </summary>
        public int CreateProject(string pszFilename, string pszLocation, string pszName, uint grfCreateFlags, ref Guid iidProject, out IntPtr ppvProject, out int pfCanceled)
        {
            pfCanceled = 0;
            var node = CreateProject();
            var file = pszFilename;
            if ((grfCreateFlags & (uint)__VSCREATEPROJFLAGS.CPF_CLONEFILE) != 0)
            {
                file = Path.Combine(pszLocation, pszName + Path.GetExtension(pszFilename));
                node.AddFileFromTemplate(pszFilename, file);
            }
            node.BuildProject = new Microsoft.Build.Evaluation.Project(file);
            ppvProject = Marshal.GetIUnknownForObject(node);
            return VSConstants.S_OK;
        }

        public int SetSite(IOleServiceProvider psp) => VSConstants.S_OK;

        public int Close() => VSConstants.S_OK;
    }
}
