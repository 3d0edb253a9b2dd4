/*
 * Deletes a module's configuration file after a yes/no confirmation that shows its physical path.
 * It then closes any editor window still open on that path and refreshes the view model cache so
 * the explorer no longer lists the module. A null selection or any answer but yes does nothing.
 */
namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using SYMENIA.VSIX.Contracts;
    using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
    using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
    using System;
    using System.IO;

    internal class RemoveModuleMenuCommand : BaseMenuCommandHandler<ModuleExplorerModuleViewModel>
    {
        public RemoveModuleMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
        {}

        protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

        protected override int CmdId => VSIXPackageIds.cmdidRemoveModule;

        protected override void DoMenuCommand(object sender, EventArgs args)
        {
            // The open-document check and frame closing below need the UI thread.
            ThreadHelper.ThrowIfNotOnUIThread();
            var viewModel = _model.SelectedItem as ModuleExplorerModuleViewModel;

            if (viewModel != null)
            {
                var dialogResult = _vsixService.YesNoQuestionMessageBox(Resources.AreYouSureYouWantToDelete, viewModel.PhysicalPath);

                if (dialogResult == Microsoft.VisualStudio.VSConstants.MessageBoxResult.IDYES)
                {
                    string filePath = viewModel.PhysicalPath;

                    // A file already missing from disk is skipped without error, and the steps
                    // after it still run.
                    if (File.Exists(filePath))
                    {
                        // Attributes are reset to Normal first because File.Delete throws on a
                        // read-only file.
                        File.SetAttributes(filePath, FileAttributes.Normal);
                        File.Delete(filePath);
                    }

                    // This check runs even after the file is gone, so an editor still showing the
                    // deleted module is found by path and closed. Guid.Empty places no constraint
                    // on the editor type.
                    if (VsShellUtilities.IsDocumentOpen(SVSVSIXPackage.Instance, filePath, Guid.Empty,
                                out IVsUIHierarchy uiHierarchy, out uint itemID, out IVsWindowFrame windowFrame))
                    {
                        windowFrame.CloseFrame(0x10100u);
                    }

                    var cacheViewModel = _container.GetService<ISVSConfigViewModelCache>();
                    // Refreshed last so the cache rebuilds from disk without the deleted file.
                    cacheViewModel.RefreshCache();
                }
            }
        }
    }
}
