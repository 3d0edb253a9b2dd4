/*
 * Shared base for module explorer shortcut-menu handlers. CreateMenuCommand stores the explorer
 * view model and builds an OleMenuCommand from the subclass's menu GUID and command id. It wires
 * DoMenuCommand to run the command and IsMenuCommandVisible to answer status queries. Both read
 * the stored model's SelectedItem, so CreateMenuCommand or ReAttachMenuCommand must run before the
 * menu is queried.
 */
using System;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers;

internal abstract class BaseMenuCommandHandler<TVisibleFor> : ISitecoreModuleCommandHandler
{
    protected SitecoreModuleExplorerViewModel _model;
    protected IServiceProvider _container;
    protected IVSIXService _vsixService;

    protected abstract Guid MenuGuid { get; }
    protected abstract int CmdId { get; }

    protected abstract void DoMenuCommand(object sender, EventArgs args);

    public BaseMenuCommandHandler(IServiceProvider container, IVSIXService vsixService)
    {
        this._container = container;
        this._vsixService = vsixService;
    }
    public OleMenuCommand CreateMenuCommand(SitecoreModuleExplorerViewModel model)
    {
        this._model = model;
        var commandId = new CommandID(MenuGuid, CmdId);
        var menuCommand = new OleMenuCommand(DoMenuCommand, commandId);
        menuCommand.BeforeQueryStatus += IsMenuCommandVisible;
        return menuCommand;
    }
    /// <summary>
    /// Default visibility shows the item when SelectedItem is a TVisibleFor; a null selection fails
    /// the is test and hides it.
    /// </summary>
    protected virtual void IsMenuCommandVisible(object sender, EventArgs args)
    {
        var menuCommand = (sender as OleMenuCommand);
        if (_model.SelectedItem is TVisibleFor)
            menuCommand.Visible = true;
        else
            menuCommand.Visible = false;
    }

    /// <summary>
    /// Replaces the model and container behind the existing command without building a new
    /// OleMenuCommand; the VSIX service stays as it was.
    /// </summary>
    public void ReAttachMenuCommand(IServiceProvider container, SitecoreModuleExplorerViewModel model)
    {
        this._model = model;
        this._container = container;
    }
}
