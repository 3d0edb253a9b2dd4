/*
 * Adds a shortcut-menu command that opens the on-disk folder matching the selected explorer node.
 * GetFolderPath maps the type of the base class model's selected item to a directory. That same
 * mapping decides whether the command is shown, which happens only when the directory exists. It
 * also supplies the path that the VSIX service opens in the file explorer when the command runs.
 * Node types with no mapping yield an empty string, which hides the command and makes execution do
 * nothing.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels.Users;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers.OpenFolder
{
    class OpenFolderMenuCommand : BaseMenuCommandHandler<object>
    {
        private readonly IDirectoryPathService _directoryPathService;
        /// <summary>
        /// Resolved from the container on each access rather than injected, so it is looked up only
        /// when an environment node needs the configuration root.
        /// </summary>
        private ISVSService _sicService => _container.GetService<ISVSService>();

        protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

        protected override int CmdId => VSIXPackageIds.cmdidOpenFolder;

        public OpenFolderMenuCommand(IDirectoryPathService directoryPathService, IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
        {
            _directoryPathService = directoryPathService;
        }

        protected override void DoMenuCommand(object sender, EventArgs args)
        {
            var folderPath = GetFolderPath();
            // An empty result means the node type had no mapping, so nothing is opened.
            if (!string.IsNullOrEmpty(folderPath))
            {
                _vsixService.OpenFolderInExplorer(folderPath);
            }
        }

        private string GetFolderPath()
        {
            // The switch takes the first matching case, so a type listed earlier wins over any
            // base type of it listed later.
            switch (_model.SelectedItem)
            {
                // Both the environments node and a single environment map to the .sitecore folder
                // under the configuration root.
                case ModuleExplorerEnvironmentsViewModel _:
                case ModuleExplorerEnvironmentViewModel _:
                    return _directoryPathService.Combine(_sicService.SitecoreConfigurationRootPath, ".sitecore");
                case ModuleExplorerModuleViewModel module:
                    // Module, include and root nodes hold a file path, so its containing directory
                    // is used; for example C:\sln\a\module.json gives C:\sln\a.
                    return _directoryPathService.GetDirectoryName(module.PhysicalPath);
                case ModuleExplorerIncludeViewModel includeDefinition:
                    return _directoryPathService.GetDirectoryName(includeDefinition.PhysicalPath);
                case ModuleExplorerRootViewModel root:
                    return _directoryPathService.GetDirectoryName(root.PhysicalPath);
                case ModuleExplorerItemViewModel item:
                    return item.FolderPath;
                case ModuleExplorerSerializedItemsViewModel serializedItems:
                    return serializedItems.FolderPath;
                case ModuleExplorerRoleContainerViewModel roleContainer:
                    return roleContainer.RoleFolderPath;
                case ModuleExplorerRolePredicateViewModel rolePredicate:
                    return rolePredicate.RoleFolderPath;
                case ModuleExplorerUserPredicateViewModel user:
                    return user.UserFolderPath;
                case ModuleExplorerRoleViewModel role:
                    // Role nodes also store a file, so the folder holding it is opened.
                    return _directoryPathService.GetDirectoryName(role.FilePath);
                default: return string.Empty;
            }
        }

        protected override void IsMenuCommandVisible(object sender, EventArgs args)
        {
            var menuCommand = sender as Microsoft.VisualStudio.Shell.OleMenuCommand;

            if (menuCommand == null)
                return;
            // Shown only when something is selected, it is not one of the three group node types
            // excluded here, and the mapped folder exists; Directory.Exists returns false for an
            // empty string, so unmapped types stay hidden.
            menuCommand.Visible = _model.SelectedItem != null &&
                                  !(_model.SelectedItem is ModuleExplorerEnvironmentsViewModel) &&
                                  !(_model.SelectedItem is ModuleExplorerModulesViewModel) &&
                                  !(_model.SelectedItem is ModuleExplorerPluginsViewModel) &&
                                  _directoryPathService.IsDirectoryExists(GetFolderPath());
        }
    }
}
