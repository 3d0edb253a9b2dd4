/*
 * Removes the selected environment after a yes/no confirmation. The actual removal is done by the
 * view model's RemoveEnvironment command. A selection that is not an environment, or any answer
 * other than yes, leaves everything unchanged.
 */
namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
    using Microsoft.VisualStudio;
    using SYMENIA.VSIX.Contracts;
    using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
    using System;

    internal class RemoveEnvironmentMenuCommand : BaseMenuCommandHandler<ModuleExplorerEnvironmentViewModel>
    {
        protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

        protected override int CmdId => VSIXPackageIds.cmdidRemoveEnvironment;

        public RemoveEnvironmentMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
        {

        }

        protected override void DoMenuCommand(object sender, EventArgs args)
        {
            if (_model.SelectedItem is ModuleExplorerEnvironmentViewModel)
            {
                var environmentViewModel = _model.SelectedItem as ModuleExplorerEnvironmentViewModel;
                // The environment name is passed with the AreYouSureYouWantToDelete resource so
                // the user sees which environment is affected.
                var dialogResult = _vsixService.YesNoQuestionMessageBox(Resources.AreYouSureYouWantToDelete, environmentViewModel.EnvironmentName);

                // Only IDYES proceeds; closing the box or answering no skips the removal.
                if (dialogResult == VSConstants.MessageBoxResult.IDYES)
                {
                    ((ModuleExplorerEnvironmentViewModel)_model.SelectedItem).RemoveEnvironment.Execute(null);
                }
            }
        }
    }
}
