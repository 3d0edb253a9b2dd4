/*
 * Opens the sync window in pull mode for the selected module, passing the module's namespace to
 * scope the sync. The menu entry shows only for a module that has at least one include and does
 * not come from a package.
 */
namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
    using Microsoft.VisualStudio.Shell;
    using SYMENIA.VSIX.Contracts;
    using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
    using SYMENIA.VSIX.SyncSYMENIAItems;
    using System;
    using System.Linq;

    internal class PullItemForModuleMenuCommand: BaseModuleMenuCommand<ModuleExplorerModuleViewModel>
    {
        public PullItemForModuleMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
        { }

        protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

        protected override int CmdId => VSIXPackageIds.cmdidPullItemsForModuleWindowCommand;

        protected override void DoMenuCommand(object sender, EventArgs args)
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            var moduleViewModel = _model.SelectedItem as ModuleExplorerModuleViewModel;
            // The true flag selects pull; the push command passes false.
            SyncSICItemsWindowCommand.OpenSyncWindow(_container, moduleViewModel.ModuleNamespace, true);
        }

        protected override void IsMenuCommandVisible(object sender, EventArgs args)
        {
            var viewModel = _model.SelectedItem as ModuleExplorerModuleViewModel;
            var oleMenuCommand = sender as OleMenuCommand;

            // A null selection or a module with no includes hides the entry. For example, a
            // package module with two includes is still hidden, because Visible becomes !true.
            if (viewModel != null && viewModel.Includes.Any())
            {
                oleMenuCommand.Visible = !viewModel.FromPackage;
            } else
            {
                oleMenuCommand.Visible = false;
            }
        }
    }
}
