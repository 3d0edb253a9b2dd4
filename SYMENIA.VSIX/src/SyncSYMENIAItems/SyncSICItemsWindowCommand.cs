using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SYMENIA.VSIX.Project;

namespace SYMENIA.VSIX.SyncSYMENIAItems
{
    /// <summary>
    /// Opens the sync tool window (GuidList.SyncWindowString) for a push or a pull, of all modules or of one
    /// module's namespace. The window reads the request when it loads, and SyncRequested tells an open window.
    /// </summary>
    internal static class SyncSICItemsWindowCommand
    {
        public static string ModuleNamespace { get; private set; }

        public static bool Pull { get; private set; }

        public static event EventHandler SyncRequested;

        public static void OpenSyncWindow(IServiceProvider container, string moduleNamespace, bool pull)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            ModuleNamespace = moduleNamespace;
            Pull = pull;

            var shell = (IVsUIShell)Package.GetGlobalService(typeof(SVsUIShell));
            var windowGuid = new Guid(GuidList.SyncWindowString);
            ErrorHandler.ThrowOnFailure(shell.FindToolWindow((uint)__VSFINDTOOLWIN.FTW_fForceCreate, ref windowGuid, out var frame));
            ErrorHandler.ThrowOnFailure(frame.Show());
            SyncRequested?.Invoke(null, EventArgs.Empty);
        }
    }
}
