/*
 * Shows the serialized item files of one folder as a lazily filled tree node. While collapsed, the
 * node holds a single placeholder child whenever the folder exists and contains any file, which
 * lets the tree offer an expander. Expanding replaces the placeholder with one item per .yml file,
 * and collapsing restores the placeholder. The switch is driven by the node's own IsExpanded
 * change notifications.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    public abstract class ModuleExplorerSerializedItemsViewModel : ModuleExplorerBaseViewModel
    {
        public string FolderPath { get; set; }


        #region Overridables

        [NotificationProperty]
        public abstract ObservableCollection<ModuleExplorerItemViewModel> Items { get; set; }

        #endregion Overridables

        public ModuleExplorerSerializedItemsViewModel(string folderPath)
        {
            FolderPath = folderPath;
            Items = new ObservableCollection<ModuleExplorerItemViewModel>();
            PropertyChanged += ModuleExplorerSerializedItemsViewModel_PropertyChanged;
            InitializeClosedItemsFolder();
        }

        private void ModuleExplorerSerializedItemsViewModel_PropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsExpanded") return;
            if (IsExpanded)
                InitializeOpenItemsFolder();
            else InitializeClosedItemsFolder();
        }

        private void InitializeOpenItemsFolder()
        {
            // The placeholder check keeps a repeated expand from rereading the folder; items are
            // named after the file without its extension and inherit FromPackage.
            if (Items.OfType<ModuleExplorerItemFolderPlaceholderViewModel>().Any())
            {
                Items.Clear();
                var itemFiles = Directory.GetFiles(FolderPath, "*.yml");
                foreach (var filePath in itemFiles)
                {
                    var item = AutoPropertyProxy.Allocate<ModuleExplorerItemViewModel>(o => o.Name = Path.GetFileNameWithoutExtension(filePath), filePath);
                    item.FromPackage = FromPackage;

                    Items.Add(item);
                }
            }
        }

        private void InitializeClosedItemsFolder()
        {
            // Without a folder path the items are left as they are.
            if (string.IsNullOrEmpty(FolderPath))
                return;
            Items.Clear();

            if (Directory.Exists(FolderPath) && Directory.GetFiles(FolderPath).Any())
            {
                IsExpanded = false;
                Items.Add(AutoPropertyProxy.Allocate<ModuleExplorerItemFolderPlaceholderViewModel>());
            }
        }
    }
}
