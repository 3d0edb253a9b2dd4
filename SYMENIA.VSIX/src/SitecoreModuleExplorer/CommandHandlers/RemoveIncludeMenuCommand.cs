/*
 * Removes the selected include from its owning module after a yes/no confirmation. It then
 * persists the change through the inherited SaveModule, which writes the module configuration and
 * closes the selected item's editor frame.
 */
namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
    using Microsoft.VisualStudio.Shell;
    using SYMENIA.VSIX.Contracts;
    using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
    using System;

    internal class RemoveIncludeMenuCommand : BaseModuleMenuCommand<ModuleExplorerIncludeViewModel>
    {
        public RemoveIncludeMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
        { }

        protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

        protected override int CmdId => VSIXPackageIds.cmdidRemoveInclude;

        protected override void DoMenuCommand(object sender, EventArgs args)
        {
            // Required because SaveModule also asserts the UI thread.
            ThreadHelper.ThrowIfNotOnUIThread();
            var viewModel = _model.SelectedItem as ModuleExplorerIncludeViewModel;
            var dialogResult = _vsixService.YesNoQuestionMessageBox(Resources.AreYouSureYouWantToDelete, viewModel.Name);

            if (dialogResult == Microsoft.VisualStudio.VSConstants.MessageBoxResult.IDYES)
            {
                // The selected include is the command parameter, telling the owner module which
                // include to drop.
                viewModel.OwnerModule.RemoveInclude.Execute(_model.SelectedItem);

                // save change to the sic config
                var moduleViewModel = viewModel.OwnerModule;
                // Saving after the removal means the written configuration no longer contains the
                // include.
                SaveModule(moduleViewModel);
            }
        }
    }
}
