/*
 * Base view model that holds a list of module view models, which starts empty for derived explorer
 * views to fill.
 */
namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    using System.Collections.ObjectModel;
    using SYMENIA.WPFLibrary.Support;

    public abstract class ModuleExplorerModulesViewModel : ModuleExplorerBaseViewModel
    {
        public ModuleExplorerModulesViewModel()
        {
            // This is set through the abstract property, so the derived class's setter runs before
            // that class's own constructor body.
            this.Modules = new ObservableCollection<ModuleExplorerModuleViewModel>();
        }

        [NotificationProperty]
        public abstract ObservableCollection<ModuleExplorerModuleViewModel> Modules { get; set; }

        protected override void DoOpenEditor(object param)
        {
        }
    }
}
