/*
 * Adds a shortcut-menu command that removes the selected user predicate from its owning module
 * after a yes/no confirmation. Once the user is removed, the command hands that module to
 * SaveModule.
 */
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels.Users;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers.Users
{
    class RemoveUserMenuCommand : BaseModuleMenuCommand<ModuleExplorerUserPredicateViewModel>
    {

        public RemoveUserMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container,
            vsixService)
        {
        }

        protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

        protected override int CmdId => VSIXPackageIds.cmdidRemoveUser;

        protected override void DoMenuCommand(object sender, EventArgs args)
        {
            // Throws when called off the UI thread, since the confirmation shows a message box.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(DoMenuCommand));

            var selectedUser = _model.SelectedItem as ModuleExplorerUserPredicateViewModel;

            if (selectedUser == null)
                return;

            // The prompt names the user as Domain\Pattern; for example domain sitecore and pattern
            // Admin show as sitecore\Admin.
            var dialogResult = _vsixService
                .YesNoQuestionMessageBox(Resources.AreYouSureYouWantToDelete, new[] { $"{selectedUser.Domain}\\{selectedUser.Pattern}" });

            // Any answer other than Yes leaves the module unchanged and unsaved.
            if(dialogResult != VSConstants.MessageBoxResult.IDYES)
                return;

            // Removal runs through the owner module's RemoveUser command before SaveModule is
            // called with that same module.
            selectedUser.OwnerModule.RemoveUser.Execute(_model.SelectedItem);

            SaveModule(selectedUser.OwnerModule);
        }
    }
}
