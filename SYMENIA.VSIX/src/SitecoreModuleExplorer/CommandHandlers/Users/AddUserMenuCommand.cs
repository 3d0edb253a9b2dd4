/*
 * Adds a shortcut-menu command that starts adding a user, shown only when a module node or a users
 * container node is selected. Running it delegates to the module's AddUser command. For a module
 * node that command is called directly, and for a users container it is reached through the
 * container's Owner.
 */
using System;
using SYMENIA.VSIX.Contracts;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers.Users
{
    class AddUserMenuCommand : BaseMenuCommandHandler<object>
    {
        public AddUserMenuCommand(IServiceProvider container, IVSIXService vsixService) 
            : base(container,
                vsixService)
        {
        
        }

        protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

        protected override int CmdId => VSIXPackageIds.cmdidAddUser;

        protected override void DoMenuCommand(object sender, EventArgs args)
        {
            var selectedViewModel = _model.SelectedItem;

            if (selectedViewModel is ViewModels.ModuleExplorerModuleViewModel module)
            {
                // The selected item here is the module itself, so the module is passed to its own
                // command.
                module.AddUser.Execute(_model.SelectedItem);
            }

            else if (selectedViewModel is ViewModels.Users.ModuleExplorerUserContainerViewModel usersContainer)
            {
                // The container is not passed on; its owning module is both the command's source
                // and its argument, matching the module branch above.
                var owner = usersContainer.Owner;
                owner.AddUser.Execute(owner);
            }

        }

        protected override void IsMenuCommandVisible(object sender, EventArgs args)
        {
            var menuCommand = sender as Microsoft.VisualStudio.Shell.OleMenuCommand;

            if (menuCommand == null)
                return;

            // Visibility covers exactly the two types that DoMenuCommand handles, so a visible
            // command always has a branch to run.
            menuCommand.Visible = _model.SelectedItem is ViewModels.Users.ModuleExplorerUserContainerViewModel || _model.SelectedItem is ViewModels.ModuleExplorerModuleViewModel;
        }
    }
}
