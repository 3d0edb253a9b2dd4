/*
 * Opens the file behind the selected Sitecore module explorer node in the code editor when the
 * View Code shortcut-menu command runs. The base handler supplies the selection model and the
 * service that reaches the DTE, while this class names the command and picks a path by the
 * selected node's type. Environment nodes go to the environments node's own editor command instead
 * of a file.
 */
using Microsoft.VisualStudio.Shell;
using System;
using System.Linq;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
    internal class ViewCodeMenuCommand : BaseMenuCommandHandler<object>
    {
        public ViewCodeMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
        {
        }

        /// <summary>
        /// Together with CmdId, this names the shortcut-menu command set entry that the handler
        /// binds to.
        /// </summary>
        protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

        protected override int CmdId => VSIXPackageIds.cmdidViewCode;

        protected override void DoMenuCommand(object sender, EventArgs args)
        {
            // The DTE automation calls below must run on the UI thread, so a call from another
            // thread throws here before any file is opened.
            ThreadHelper.ThrowIfNotOnUIThread();

            // The environments group and a single environment open the same editor, reached
            // through the first root's environments node.
            if (_model.SelectedItem is ModuleExplorerEnvironmentsViewModel || _model.SelectedItem is ModuleExplorerEnvironmentViewModel)
            {
                var moduleRoot = _model.Root.FirstOrDefault();
                // With an empty tree there is nothing to open, so the command returns without
                // doing anything.
                if (moduleRoot == null)
                    return;

                var environmentsNode = moduleRoot.BrowsableSICElements.OfType<ModuleExplorerEnvironmentsViewModel>().FirstOrDefault();
                environmentsNode?.OpenEditor.Execute(null);
            }

            if (_model.SelectedItem is ModuleExplorerModuleViewModel)
                _vsixService.GetDTE2().ItemOperations.OpenFile((_model.SelectedItem as ModuleExplorerModuleViewModel)!.PhysicalPath, EnvDTE.Constants.vsViewKindCode);

            if (_model.SelectedItem is ModuleExplorerRootViewModel)
                _vsixService.GetDTE2().ItemOperations.OpenFile((_model.SelectedItem as ModuleExplorerRootViewModel)!.PhysicalPath, EnvDTE.Constants.vsViewKindCode);

            // Rule containers and includes open their owning module's file, using
            // OwnerModule.PhysicalPath.
            if (_model.SelectedItem is ModuleExplorerRuleContainerViewModel)
            {
                var item = _model.SelectedItem as ModuleExplorerRuleContainerViewModel;
                _vsixService.GetDTE2().ItemOperations.OpenFile(item!.OwnerModule.PhysicalPath, EnvDTE.Constants.vsViewKindCode);
            }
            if (_model.SelectedItem is ModuleExplorerIncludeViewModel)
            {
                var item = _model.SelectedItem as ModuleExplorerIncludeViewModel;
                _vsixService.GetDTE2().ItemOperations.OpenFile(item!.OwnerModule.PhysicalPath, EnvDTE.Constants.vsViewKindCode);
            }
            // A plugin, and likewise the plugins group below, opens the PhysicalPath of its Owner.
            if (_model.SelectedItem is ModuleExplorerPluginViewModel)
                _vsixService.GetDTE2().ItemOperations.OpenFile((_model.SelectedItem as ModuleExplorerPluginViewModel)!.Owner.PhysicalPath, EnvDTE.Constants.vsViewKindCode);
            if (_model.SelectedItem is ModuleExplorerPluginsViewModel)
                _vsixService.GetDTE2().ItemOperations.OpenFile((_model.SelectedItem as ModuleExplorerPluginsViewModel)!.Owner.PhysicalPath, EnvDTE.Constants.vsViewKindCode);
        }

        protected override void IsMenuCommandVisible(object sender, EventArgs args)
        {
            var cmd = sender as OleMenuCommand;
            // The command is hidden when nothing is selected or a serialized-items node is
            // selected, and shown for every other selection.
            if (_model.SelectedItem == null || _model.SelectedItem is ModuleExplorerSerializedItemsViewModel)
            {
                cmd!.Visible = false;
                return;
            }

            cmd!.Visible = true;
        }
    }
}
