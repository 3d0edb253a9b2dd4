/*
 * Creates a new environment from the explorer's shortcut menu. It builds an environment
 * configuration named NewEnvironment and maps it onto a proxied view model. The configuration is
 * registered in the first root's Environments and the view model in the visible collection. The
 * view model is marked dirty and its editor is opened. Any exception along the way goes to
 * IVSIXService.HandleError instead of escaping the menu handler.
 */
namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
    using Microsoft.Extensions.DependencyInjection;
    using Sitecore.DevEx.Configuration.Authentication;
    using SYMENIA.VSIX.Contracts;
    using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
    using SYMENIA.WPFLibrary.Support;
    using Sitecore.DevEx.Configuration.Models;
    using System;
    using System.Linq;


    internal class NewEnvironmentMenuCommand : BaseMenuCommandHandler<ModuleExplorerEnvironmentsViewModel>
    {
        protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

        protected override int CmdId => VSIXPackageIds.cmdidNewEnvironment;

        public NewEnvironmentMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
        {
                
        }

        protected override void DoMenuCommand(object sender, EventArgs args)
        {
            try
            {
                var collectionViewModel = _model.SelectedItem as ModuleExplorerEnvironmentsViewModel;

                // The first root view model is handed to the proxy as its only allocation
                // argument.
                var newEnvironmentViewModel = AutoPropertyProxy.Allocate<ModuleExplorerEnvironmentViewModel>(new object[] { _model.Root.First() });

                // The configuration is given the container's authentication provider factory.
                var newConfigObject = new EnvironmentConfiguration(_container.GetRequiredService<IAuthenticationProviderFactory>())
                {
                    Name = "NewEnvironment"
                };

                newEnvironmentViewModel.MapSICConfigObject(newConfigObject);

                // The name is the key, so if an environment called NewEnvironment already exists
                // and Add throws, the catch below reports it and the editor is not opened.
                _model.Root.First().OriginalObject.RootConfiguration.Environments.Add(newConfigObject.Name, newConfigObject);

                // This adds the view model to the visible collection after the configuration has
                // been registered, so both hold the same new environment.
                collectionViewModel.Environments.Add(newEnvironmentViewModel);

                newEnvironmentViewModel.IsDirty = true;

                newEnvironmentViewModel.OpenEditor.Execute(null);
            }
            catch (Exception ex)
            {
                _container.GetService<IVSIXService>().HandleError(ex, "Error creating new environment");
            }
        }
    }
}
