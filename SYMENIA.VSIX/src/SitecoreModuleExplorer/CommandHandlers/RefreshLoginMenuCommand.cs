/*
 * Re-runs login for the selected environment by executing its view model's Login command. When the
 * selection is not an environment view model, the handler does nothing.
 */
namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
    using SYMENIA.VSIX.Contracts;
    using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
    using System;

    internal class RefreshLoginMenuCommand : BaseMenuCommandHandler<ModuleExplorerEnvironmentViewModel>
                        {
        protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

        protected override int CmdId => VSIXPackageIds.cmdidRefreshLogin;

        public RefreshLoginMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
        {

        }

        protected override void DoMenuCommand(object sender, EventArgs args)
        {
            // This type check guards the explicit cast below, so other selections fall through
            // silently.
            if (_model.SelectedItem is ModuleExplorerEnvironmentViewModel)
            {
                ((ModuleExplorerEnvironmentViewModel)_model.SelectedItem).Login.Execute(null);
            }
        }
    }
}
