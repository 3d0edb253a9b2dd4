using System;
using System.Linq;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace SYMENIA.VSIX.Automation.VSAutomation
{
    /// <summary>
    /// Automation object of a SYMENIA project node: the environment's DTE and the automation project whose
    /// file is the node's project file.
    /// </summary>
    public class OASVSVSProject
    {
        private readonly SYMENIAProjectNode _project;

        public OASVSVSProject(SYMENIAProjectNode project)
        {
            _project = project;
        }

        public DTE DTE
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                return (DTE)ServiceProvider.GlobalProvider.GetService(typeof(SDTE));
            }
        }

        public EnvDTE.Project Project
        {
            get
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                var file = _project.BuildProject?.FullPath;
                return DTE.Solution.Projects.Cast<EnvDTE.Project>()
                    .FirstOrDefault(p => string.Equals(p.FullName, file, StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
