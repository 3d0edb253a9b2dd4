/*
 * Creates a new module. A modal dialog collects a namespace and a file path. If the dialog returns
 * OK, a module config is built and written, and the view model cache is refreshed. The new
 * module's editor opens once the cache can find the module by its file path. Any other dialog
 * result does nothing.
 */
namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers
{
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.VisualStudio.Shell;
    using SYMENIA.VSIX.Contracts;
    using SYMENIA.VSIX.PermissiveParser.Models;
    using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
    using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
    using SYMENIA.WPFLibrary.Support;
    using System;
    using System.Threading.Tasks;

    internal class NewModuleMenuCommand : BaseMenuCommandHandler<ModuleExplorerModulesViewModel>
    {
        /// <summary>
        /// Resolved from the container on each access rather than stored in a field.
        /// </summary>
        private ISVSService _sicService => _container.GetService<ISVSService>();

        protected override Guid MenuGuid => VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

        protected override int CmdId => VSIXPackageIds.cmdidNewModule;

        public NewModuleMenuCommand(IServiceProvider container, IVSIXService vsixService) : base(container, vsixService)
        {
        }

        protected override void DoMenuCommand(object sender, EventArgs args)
        {
            // The same view model instance is bound into the dialog, so the values typed there are
            // read back from it after the dialog closes.
            var viewModel = AutoPropertyProxy.Allocate<NewModuleViewModel>();
            var newModuleWindow = new NewSitecoreModuleExplorerElement
            {
                DataContext = AutoPropertyProxy.Allocate<NewSitecoreModuleExplorerElementViewModel>(o =>
                {
                    o.ElementViewModel = viewModel;
                }),
                Title = "New Module"
            };

            var dialogResult = _vsixService.ShowDialog(newModuleWindow, false);

            // The int result is compared with the Windows Forms OK value.
            if (dialogResult == (int)System.Windows.Forms.DialogResult.OK)
            {
                // add  module
                var configModel = new VSIXModuleConfig();
                // This seeds the config with a one-property JSON document. For example, namespace
                // Acme.Feature gives {"namespace": "Acme.Feature"}.
                configModel.ParseJSON($"{{\"namespace\": \"{viewModel.ModuleNamespace}\"}}");
                configModel.ModuleNamespace = viewModel.ModuleNamespace;
                configModel.ParsedFilePath = viewModel.ModuleFilePath;

                _sicService.WriteModuleConfiguration(configModel);
                var cacheViewModel = _container.GetService<ISVSConfigViewModelCache>();
                // Refreshed before the lookup below so the module file just written can be found.
                cacheViewModel.RefreshCache();

                ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
                {
                    // ConfigureAwait(false) may resume off the UI thread, so the code switches
                    // back to the main thread before touching the editor. A null result, meaning
                    // no module matched the path, opens nothing.
                    var newModuleViewModel = await cacheViewModel.GetModuleByFilenameAsync(viewModel.ModuleFilePath).ConfigureAwait(false);

                    if (newModuleViewModel != null)
                    {
                        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                        newModuleViewModel.OpenEditor.Execute(null);
                    }
                });
            }
            
        }
    }
}
