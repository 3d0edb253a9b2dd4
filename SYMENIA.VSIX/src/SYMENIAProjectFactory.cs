/*
 * Builds the project node for this project type: the base factory calls CreateProject, which wraps
 * the stored package in a SYMENIAProjectNode and sites it before returning it.
 */
using Microsoft;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Project;
using Microsoft.VisualStudio.Shell;
using System;
using System.Runtime.InteropServices;

namespace SYMENIA.VSIX
{
    [Guid("3BC0F848-6BB0-4F91-B8C2-4039C88206AB")]
    internal class SYMENIAProjectFactory : ProjectFactory
    {
        SVSVSIXPackage _package;

        public SYMENIAProjectFactory(SVSVSIXPackage package)
            : base(package)
        {
            _package = package;
        }

        protected override ProjectNode CreateProject()
        {
            // Must run on the UI thread, because siting the node and querying package services
            // require it.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(CreateProject));

            var project = new SYMENIAProjectNode(_package);
            // SetSite takes the OLE IServiceProvider, so that interface is requested from the
            // package through its managed System.IServiceProvider.
            project.SetSite((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)((System.IServiceProvider)_package).GetService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider)));

            return project;
        }
    }
}
