/*
 * View model for the environments node. It holds the environment child view models, and opening
 * its editor opens the user.json file from the .sitecore folder beside the Sitecore configuration
 * root in the Visual Studio editor.
 */
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.Contracts;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    public abstract class ModuleExplorerEnvironmentsViewModel : ModuleExplorerBaseViewModel
    {
        [NotificationProperty]
        public abstract ObservableCollection<ModuleExplorerEnvironmentViewModel> Environments { get; set; }

        public ModuleExplorerEnvironmentsViewModel()
        {
            Environments = new ObservableCollection<ModuleExplorerEnvironmentViewModel>();
        }

        protected override void DoOpenEditor(object param)
        {
            var vsService = SVSVSIXPackage.Container.GetService<IVSIXService>();
            var filename = Path.Combine(Path.GetDirectoryName(SVSVSIXPackage.Container.GetService<ISVSService>().SitecoreConfigurationRootPath), ".sitecore\\user.json");

            ThreadHelper.ThrowIfNotOnUIThread(nameof(DoOpenEditor));
            vsService.GetDTE2().ItemOperations.OpenFile(filename, EnvDTE.Constants.vsViewKindPrimary);
        }
    }
}
