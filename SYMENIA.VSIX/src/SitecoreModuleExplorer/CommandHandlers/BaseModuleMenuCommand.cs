/*
 * Shared base for module menu commands that adds a save step. SaveModule writes the owning
 * module's backing configuration object through the ISVSService from the package container. It
 * then closes the editor frame of whatever item is currently selected.
 */
namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.VisualStudio.Shell;
    using SYMENIA.VSIX.Contracts;
    using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
    using System;

    internal abstract class BaseModuleMenuCommand<TViewModel> : BaseMenuCommandHandler<TViewModel>
    {
        public BaseModuleMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
        { }

        protected void SaveModule(ModuleExplorerModuleViewModel ownerModule)
        {
            // Closing a window frame needs the UI thread, so any other thread throws here before
            // anything is written.
            ThreadHelper.ThrowIfNotOnUIThread();
            var originalObject = ownerModule.OriginalObject;
            var svc = SVSVSIXPackage.Container.GetService<ISVSService>();
            svc.WriteModuleConfiguration(originalObject);
            ((ModuleExplorerModuleEditorViewModelBase)(object)_model.SelectedItem).CloseFrame();
        }
    }
}
