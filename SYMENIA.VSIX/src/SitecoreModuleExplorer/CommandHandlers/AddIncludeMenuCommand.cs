/*
 * Shortcut-menu handler that runs the selected module's AddInclude command, passing that same
 * module as its argument; the base class shows the menu item only when the selection is a module
 * view model.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using System;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers;

internal class AddIncludeMenuCommand : BaseMenuCommandHandler<ModuleExplorerModuleViewModel>
{
    public AddIncludeMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
    {
    }

    protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

    protected override int CmdId => VSIXPackageIds.cmdidAddInclude;

    protected override void DoMenuCommand(object sender, EventArgs args)
    {
        ((ModuleExplorerModuleViewModel)_model.SelectedItem).AddInclude.Execute((ModuleExplorerModuleViewModel)_model.SelectedItem);
    }
}
