/*
 * Shortcut-menu handler that adds a rule to the module owning the current selection, which may be
 * an include or a rule container. Because the type argument is object, its own override decides
 * visibility instead of the base class's type check.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using System;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers;

internal class AddRuleMenuCommand : BaseMenuCommandHandler<object>
{
    public AddRuleMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
    {
    }

    protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

    protected override int CmdId => VSIXPackageIds.cmdidAddRule;

    protected override void DoMenuCommand(object sender, EventArgs args)
    {
        // The two checks match different types, so at most one runs; for any other selection,
        // including null, the command does nothing.
        if (_model.SelectedItem is ModuleExplorerIncludeViewModel)
        {
            var include = (ModuleExplorerIncludeViewModel)_model.SelectedItem;
            include.OwnerModule.AddRule.Execute(include);
        }
        if (_model.SelectedItem is ModuleExplorerRuleContainerViewModel)
        {
            var ruleContainer = (ModuleExplorerRuleContainerViewModel)_model.SelectedItem;
            ruleContainer.OwnerModule.AddRule.Execute(ruleContainer);
        }
    }
    /// <summary>
    /// Shown only for includes and rule containers, the same two cases that DoMenuCommand handles.
    /// </summary>
    protected override void IsMenuCommandVisible(object sender, EventArgs args)
    {
        var menuCommand = (sender as OleMenuCommand);
        if (_model.SelectedItem is ModuleExplorerIncludeViewModel || _model.SelectedItem is ModuleExplorerRuleContainerViewModel)
            menuCommand.Visible = true;
        else
            menuCommand.Visible = false;
    }

}
