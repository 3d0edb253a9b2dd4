/*
 * Internal contract for creating the menu command for a module explorer view model, and for
 * reattaching it using a service provider.
 */
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using System;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Contracts
{
    internal interface ISitecoreModuleCommandHandler
    {
        OleMenuCommand CreateMenuCommand(SitecoreModuleExplorerViewModel model);
        void ReAttachMenuCommand(IServiceProvider container, SitecoreModuleExplorerViewModel model);
    }
}
