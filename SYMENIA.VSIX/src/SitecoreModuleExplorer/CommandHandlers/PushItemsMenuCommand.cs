/*
 * Opens the sync window in push mode from the explorer root. It passes null instead of a module
 * namespace, so the sync is not limited to one module. The false flag selects push.
 */
namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
    using Microsoft.VisualStudio.Shell;
    using SYMENIA.VSIX.Contracts;
    using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
    using SYMENIA.VSIX.SyncSYMENIAItems;
    using System;

    internal class PushItemsMenuCommand : BaseModuleMenuCommand<ModuleExplorerRootViewModel>
    {
        public PushItemsMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
        {

        }

        protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

        protected override int CmdId => VSIXPackageIds.cmdidPushItemsWindowCommand;

        protected override void DoMenuCommand(object sender, EventArgs args)
        { // do all
            // The sync window must be opened from the UI thread.
            ThreadHelper.ThrowIfNotOnUIThread();
            SyncSICItemsWindowCommand.OpenSyncWindow(_container, null, false);
        }
    }
}
