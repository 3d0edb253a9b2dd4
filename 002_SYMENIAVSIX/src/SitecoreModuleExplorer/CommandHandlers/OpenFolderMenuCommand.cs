namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using SYMENIA.VSIX.Contracts;
    using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
    using System;
    using System.IO;

    /// <summary>
    /// Opens the folder in the file explorer that matches whichever node is selected.
    /// </summary>
    internal class OpenFolderMenuCommand : BaseMenuCommandHandler<object>
    {
        private ISVSService _sicService;

        protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

        protected override int CmdId => VSIXPackageIds.cmdidSitecoreModuleExplorerOpenFolder;

        public OpenFolderMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
        {
            _sicService = _container.GetService<ISVSService>();
        }

        protected override void DoMenuCommand(object sender, EventArgs args)
        {
            string folderPath = null;

            // Both the environments list and a single environment map to the ".sitecore" folder
            // under the configuration root.
            if (_model.SelectedItem is ModuleExplorerEnvironmentsViewModel || _model.SelectedItem is ModuleExplorerEnvironmentViewModel)
            {
                folderPath = Path.Combine(_sicService.SitecoreConfigurationRootPath, ".sitecore");
            }
            else if (_model.SelectedItem is ModuleExplorerModuleViewModel)
            {
                // Modules, includes and the root point at a file, so their containing directory is
                // opened.
                folderPath = Path.GetDirectoryName(((ModuleExplorerModuleViewModel)_model.SelectedItem).PhysicalPath);
            }
            else if (_model.SelectedItem is ModuleExplorerIncludeViewModel)
            {
                folderPath = Path.GetDirectoryName(((ModuleExplorerIncludeViewModel)_model.SelectedItem).PhysicalPath);
            }
            else if (_model.SelectedItem is ModuleExplorerRootViewModel)
            {
                folderPath = Path.GetDirectoryName(((ModuleExplorerRootViewModel)_model.SelectedItem).PhysicalPath);
            }
            else if (_model.SelectedItem is ModuleExplorerSerializedItemsViewModel)
            {
                // Serialized items and single items already carry a folder path and are used as
                // is.
                folderPath = ((ModuleExplorerSerializedItemsViewModel)_model.SelectedItem).FolderPath;
            }
            else if (_model.SelectedItem is ModuleExplorerItemViewModel)
            {
                folderPath = ((ModuleExplorerItemViewModel)_model.SelectedItem).FolderPath;
            }

            // Selections of any other type leave the path null and nothing opens.
            if (!string.IsNullOrEmpty(folderPath))
            {
                _vsixService.OpenFolderInExplorer(folderPath);
            }
        }

        protected override void IsMenuCommandVisible(object sender, EventArgs args)
        {
            var oleMenuCommand = sender as OleMenuCommand;

            // Hidden when nothing is selected and for the environments and modules collection
            // nodes; every other node shows it.
            if (_model.SelectedItem == null || _model.SelectedItem is ModuleExplorerEnvironmentsViewModel || _model.SelectedItem is ModuleExplorerModulesViewModel)
            {
                oleMenuCommand.Visible = false;
            }
            else
            {
                oleMenuCommand.Visible = true;
            }
        }
    }
}
