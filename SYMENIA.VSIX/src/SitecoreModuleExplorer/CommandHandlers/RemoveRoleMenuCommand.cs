/*
 * Shortcut-menu command that deletes the selected role predicate from its module, after a yes/no
 * confirmation, and then saves the module.
 */
using System;

using Microsoft;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;

using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
    class RemoveRoleMenuCommand : BaseModuleMenuCommand<ModuleExplorerRolePredicateViewModel>
    {
        public RemoveRoleMenuCommand(
            System.IServiceProvider container,
            SYMENIA.VSIX.Contracts.IVSIXService vsixService)
            : base (container, vsixService)
        {
        }

        protected override Guid MenuGuid
        {
            get
            {
                return VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;
            }
        }
        protected override int CmdId => VSIXPackageIds.cmdidRemoveRole;

        protected override void DoMenuCommand(object sender, EventArgs args)
        {
            // The confirmation message box needs the UI thread, so a call from elsewhere fails
            // here before any dialog is shown.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(DoMenuCommand));
            var role = _model.SelectedItem as ModuleExplorerRolePredicateViewModel;

            // The role appears as domain\pattern, the same form the role editor uses for its
            // caption. Any answer other than Yes leaves the module untouched.
            if (_vsixService.YesNoQuestionMessageBox(Resources.AreYouSureYouWantToDelete, $@"{role.Domain}\{role.Pattern}") == VSConstants.MessageBoxResult.IDYES)
            {
                // The role is removed before SaveModule runs, so the module already lacks the role
                // when it is saved.
                role.OwnerModule.RemoveRole.Execute(_model.SelectedItem);
                var module = role.OwnerModule;
                SaveModule(module);
            }
        }
    }
}
