using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.Project;
using SYMENIA.VSIX.SyncSYMENIAItems.ViewModels;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SyncSYMENIAItems
{
    /// <summary>
    /// The sync tool window. SyncSICItemsWindowCommand.OpenSyncWindow finds (or creates) it by its GUID and raises
    /// SyncRequested; each request gets a new view model for the kept module namespace and direction.
    /// </summary>
    [Guid(GuidList.SyncWindowString)]
    public class SyncSICItemsWindow : ToolWindowPane
    {
        private readonly SyncSICItemsWindowControl _control = new SyncSICItemsWindowControl();

        public SyncSICItemsWindow() : base(null)
        {
            Caption = "Sync Items";
            Content = _control;
            SyncSICItemsWindowCommand.SyncRequested += (s, e) => LoadRequest();
        }

        private void LoadRequest()
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            var model = AutoPropertyProxy.Allocate<SyncSICItemsViewModel>(SVSVSIXPackage.Container, SyncSICItemsWindowCommand.ModuleNamespace, SyncSICItemsWindowCommand.Pull);
            _control.DataContext = model;
            model.Start();
        }
    }
}
