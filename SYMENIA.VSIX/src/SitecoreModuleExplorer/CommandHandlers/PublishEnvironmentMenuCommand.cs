/*
 * Publishes the selected environment from the explorer's shortcut menu. It delegates the work to
 * the Publish command of that environment's view model. The menu GUID and command ID bind this
 * handler to that menu entry.
 */
namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
    using SYMENIA.VSIX.Contracts;
    using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
    using System;

    internal class PublishEnvironmentMenuCommand : BaseMenuCommandHandler<ModuleExplorerEnvironmentViewModel>
    {
        protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

        protected override int CmdId => VSIXPackageIds.cmdidPublishEnvironment;

        public PublishEnvironmentMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
        {
        }

        protected override void DoMenuCommand(object sender, EventArgs args)
        {
            // The selection is cast with as and used without a null check, so this handler relies
            // on an environment being selected.
            var environmentViewModelInstance = _model.SelectedItem as ModuleExplorerEnvironmentViewModel;
            environmentViewModelInstance.Publish.Execute(null);
        }
    }
}
