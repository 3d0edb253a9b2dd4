/*
 * Shortcut-menu command that adds a role to a module in the module explorer. It is shown only when
 * the selected tree item is a module or that module's role container. Both cases end in the
 * module's AddRole command: a selected container is first resolved to its Owner module, so the
 * command always runs against a module view model.
 */
using System;

using Microsoft;
using Microsoft.VisualStudio.Shell;

using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
    class AddRoleMenuCommand : BaseMenuCommandHandler<object>
    {
        public AddRoleMenuCommand(
            System.IServiceProvider container, 
            SYMENIA.VSIX.Contracts.IVSIXService vsixService)
            : base(container, vsixService)
        {
        }

        protected override Guid MenuGuid
        {
            get
            {
                return VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;
            }
        }
        /// <summary>
        /// Together with MenuGuid this identifies the command in the shortcut menu; the remove
        /// command uses cmdidRemoveRole.
        /// </summary>
        protected override int CmdId => VSIXPackageIds.cmdidAddRole;

        protected override void DoMenuCommand(object sender, EventArgs args)
        {
            // Any other selection does nothing, which matches the visibility rule in
            // IsMenuCommandVisible.
            if (_model.SelectedItem is ModuleExplorerModuleViewModel)
            {
                ((ModuleExplorerModuleViewModel)_model.SelectedItem).AddRole.Execute(_model.SelectedItem);
            }
            else if (_model.SelectedItem is ModuleExplorerRoleContainerViewModel)
            {
                // A container forwards to its owning module, and that module becomes the command
                // parameter, the same parameter the first branch passes when the module itself is
                // selected.
                var module = ((ModuleExplorerRoleContainerViewModel)_model.SelectedItem).Owner;
                module.AddRole.Execute(module);
            }
        }

        protected override void IsMenuCommandVisible(object sender, EventArgs args)
        {
            // The as-cast gives null for any sender that is not an OleMenuCommand, and the Visible
            // assignments below would then throw.
            var menu = sender as OleMenuCommand;

            if (_model.SelectedItem is ModuleExplorerRoleContainerViewModel ||
                _model.SelectedItem is ModuleExplorerModuleViewModel)
            {
                menu.Visible = true;
            }
            else
            {
                menu.Visible = false;
            }
        }
    }
}
