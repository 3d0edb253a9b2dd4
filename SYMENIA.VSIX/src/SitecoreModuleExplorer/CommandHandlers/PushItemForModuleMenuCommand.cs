/*
 * Opens the sync window in push mode for the selected module, passing the module's namespace to
 * scope the sync. The menu entry shows for any module that has at least one include.
 */
namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
    using Microsoft.VisualStudio.Shell;
    using SYMENIA.VSIX.Contracts;
    using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
    using SYMENIA.VSIX.SyncSYMENIAItems;
    using System;
    using System.Linq;

    internal class PushItemForModuleMenuCommand : BaseModuleMenuCommand<ModuleExplorerModuleViewModel>
    {
        public PushItemForModuleMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
        { }

        protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

        protected override int CmdId => VSIXPackageIds.cmdidPushItemsForModuleWindowCommand;

        protected override void DoMenuCommand(object sender, EventArgs args)
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            var moduleViewModel = _model.SelectedItem as ModuleExplorerModuleViewModel;
            // The false flag selects push; the pull command passes true.
            SyncSICItemsWindowCommand.OpenSyncWindow(_container, moduleViewModel.ModuleNamespace, false);
        }

        protected override void IsMenuCommandVisible(object sender, EventArgs args)
        {
            var viewModel = _model.SelectedItem as ModuleExplorerModuleViewModel;
            var oleMenuCommand = sender as OleMenuCommand;

            // Unlike the pull command, FromPackage is not checked, so a package module with
            // includes still shows this entry. A null selection or an empty include list hides it.
            if (viewModel != null && viewModel.Includes.Any())
            {
                oleMenuCommand.Visible = true;
            }
            else
            {
                oleMenuCommand.Visible = false;
            }
        }
    }
}
