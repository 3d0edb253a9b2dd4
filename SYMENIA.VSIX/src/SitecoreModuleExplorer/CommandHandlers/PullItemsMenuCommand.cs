/*
 * Opens the sync window in pull mode from the explorer root. It passes null instead of a module
 * namespace, so the sync is not limited to one module. The true flag selects pull.
 */
namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
    using Microsoft.VisualStudio.Shell;
    using SYMENIA.VSIX.Contracts;
    using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
    using SYMENIA.VSIX.SyncSYMENIAItems;
    using System;

    internal class PullItemsMenuCommand : BaseModuleMenuCommand<ModuleExplorerRootViewModel>
    {
        public PullItemsMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
        {

        }

        protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

        protected override int CmdId => VSIXPackageIds.cmdidPullItemsWindowCommand;

        protected override void DoMenuCommand(object sender, EventArgs args)
        { // do all
            // The sync window must be opened from the UI thread.
            ThreadHelper.ThrowIfNotOnUIThread();
            SyncSICItemsWindowCommand.OpenSyncWindow(_container, null, true);
        }
    }
}
