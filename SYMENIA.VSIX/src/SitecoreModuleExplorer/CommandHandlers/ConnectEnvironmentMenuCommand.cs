/*
 * Adds a context-menu command to the module explorer that creates a new environment referencing
 * the selected one. The command is enabled only when the selected environment does not already
 * reference another environment. When run, it builds a configuration that points at the selected
 * environment and registers it in the root configuration. It adds a matching view model to the
 * tree, marks it dirty and opens its editor. Any exception is passed to the VSIX service's error
 * handler.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;
using Sitecore.DevEx.Configuration.Authentication;
using Sitecore.DevEx.Configuration.Models;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using SYMENIA.WPFLibrary.Support;


namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
  internal class ConnectEnvironmentMenuCommand : BaseMenuCommandHandler<ModuleExplorerEnvironmentViewModel>
  {
    protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;
    protected override int CmdId => VSIXPackageIds.cmdidConnectEnvironment;

    public ConnectEnvironmentMenuCommand(IServiceProvider container, IVSIXService vsixService)
      : base(container, vsixService)
    {
    }

    protected override void IsMenuCommandVisible(object sender, EventArgs args)
    {
      // Enabled is changed only when the sender is an OleMenuCommand and the selection is an
      // environment; otherwise it keeps its previous value before the base handler runs.
      if (sender is OleMenuCommand menuCommand && _model.SelectedItem is ModuleExplorerEnvironmentViewModel env)
        menuCommand.Enabled = !env.HasReferencedEnvironment;
      base.IsMenuCommandVisible(sender, args);
    }

    protected override void DoMenuCommand(object sender, EventArgs args)
    {
      if (!(_model.SelectedItem is ModuleExplorerEnvironmentViewModel env))
        return;
      try
      {
        // First() throws when Root is empty, and the catch below reports that error.
        ModuleExplorerRootViewModel rootViewModel = _model.Root.First();
        ModuleExplorerEnvironmentViewModel newEnv = AutoPropertyProxy.Allocate<ModuleExplorerEnvironmentViewModel>(rootViewModel);
        EnvironmentConfiguration newEnvironmentConfiguration = new EnvironmentConfiguration(
          _container.GetRequiredService<IAuthenticationProviderFactory>(), null)
        {
          Name = "NewConnectedEnvironment",
          ReferenceEnvironment = env.EnvironmentName,
        };

        rootViewModel.OriginalObject.RootConfiguration.Environments.Add(newEnvironmentConfiguration.Name, newEnvironmentConfiguration);
        // If the root has no environments group, the new view model is not shown in the tree, but
        // the configuration added above stays registered.
        rootViewModel.BrowsableSICElements.OfType<ModuleExplorerEnvironmentsViewModel>().FirstOrDefault()?.Environments.Add(newEnv);
        // The view model is mapped to the configuration before it is marked dirty, so the editor
        // opens on the new settings.
        newEnv.MapSICConfigObject(newEnvironmentConfiguration);
        newEnv.IsDirty = true;
        newEnv.OpenEditor.Execute(null);
      }
      catch (Exception exception)
      {
        _container.GetRequiredService<IVSIXService>().HandleError(exception,
          $"An error occurred while creating a reference between environments.");
      }
    }
  }
}
