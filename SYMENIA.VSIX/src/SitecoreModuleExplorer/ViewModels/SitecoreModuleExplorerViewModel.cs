/*
 * View model for the module explorer tool window. It holds the single root node, and a refresh
 * pulls that node from the config view-model cache and replaces the tree on the main thread.
 * Toggling EnableWatch starts or stops a background watch through the service. The right-click
 * handler selects the tree item under the mouse so the context menu acts on that item. Failures
 * during a refresh are logged and set HasErrors.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.Behaviors;
using SYMENIA.VSIX.Behaviors.Contracts;
using SYMENIA.VSIX.Configuration.Models;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.Dialogs.Contracts;
using SYMENIA.VSIX.EditorSupport;
using SYMENIA.VSIX.PermissiveParser.Models;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.WPFLibrary.Support;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    public abstract class SitecoreModuleExplorerViewModel : AutoBindingObject, IOleMenuCommandServiceProvider
    {
        [NotificationProperty]
        public abstract ObservableCollection<ModuleExplorerRootViewModel> Root { get; set; }

        [NotificationProperty]
        public abstract bool HasErrors { get; set; }

        [NotificationProperty]
        public abstract bool EnableWatch { get; set; }

        [NotificationProperty]
        public abstract bool LicenseExpired { get; set; }

        [NotificationProperty]
        public abstract bool LoadingForm { get; set; }



        private IServiceProvider _container;
        public ModuleExplorerBaseViewModel SelectedItem { get; set; }
        private ILogger _logger;

        public SitecoreModuleExplorerViewModel()
        {
            Root = new ObservableCollection<ModuleExplorerRootViewModel>();
        }

        /// <summary>
        /// Only this constructor sets _container and _logger and hooks the EnableWatch listener, so
        /// Refresh and the commands depend on it.
        /// </summary>
        public SitecoreModuleExplorerViewModel(IServiceProvider container) : this()
        {
            _container = container;
            _logger = container.GetRequiredService<ILoggerFactory>().CreateLogger("Sitecore Module Explorer");
            this.PropertyChanged += SitecoreModuleExplorerViewModel_PropertyChanged;
        }

        private void SitecoreModuleExplorerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EnableWatch")
            {
                // Passes the new EnableWatch value to BackgroundWatch. The callback sets
                // EnableWatch to false on the main thread, which raises this handler again and
                // stops the watch.
                _container.GetRequiredService<ISVSService>().BackgroundWatch(EnableWatch, () =>
                {
                    ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
                    {
                        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                        EnableWatch = false;
                    });
                });
            }
        }

        internal void Refresh()
        {
            try
            {
                var configModelViewCache = _container.GetService<ISVSConfigViewModelCache>();
                // The cache refresh runs on the calling thread; only the tree update below is
                // moved to the main thread.
                configModelViewCache.RefreshCache();
                ThreadHelper.JoinableTaskFactory.RunAsync(async () => {
                    try
                    {
                        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                        // If the cache returns the same root instance already shown, the tree is
                        // not rebuilt.
                        if (Root.Any() && Root.First() == configModelViewCache.GetRootViewModel())
                        {
                            return;
                        }
                        Root.Clear();
                        var rootObject = configModelViewCache.GetRootViewModel();
                        // The root is expanded so its children are visible right after a refresh.
                        rootObject.IsExpanded = true;
                        Root.Add(rootObject);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "Error getting SIC Config: " + e.Message);
                        HasErrors = true;
                    }
                });
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error getting SIC Config: " + e.Message);
                HasErrors = true;
                return;
            }
        }

        #region Context sensitive menus (commands)
        public Microsoft.VisualStudio.Shell.OleMenuCommandService OleMenuCommandService { get; set; }

        public Guid MenuGroupGuid { get; set; }

        public int MenuGroupId { get; set; }

        public void PreProcessRightMouseClick(object sender, MouseButtonEventArgs e)
        {
            Microsoft.Assumes.NotNull(e);
            
            // get the clicked object
            var fe = e.OriginalSource as FrameworkElement;
            // Walks up the visual tree from the clicked element to the nearest TreeViewItem.
            while (fe != null && (fe as TreeViewItem) == null)
            {
                fe = VisualTreeHelper.GetParent(fe) as FrameworkElement;
            }
            var tvi = fe as TreeViewItem;
            if (tvi != null)
            {
                // Selecting the item makes the context menu target the row under the mouse, not
                // the previous selection.
                tvi.IsSelected = true;
                SelectedItem = tvi.DataContext as ModuleExplorerBaseViewModel;
                return;
            }
            // A click outside any item is marked handled, and the selection is cleared.
            e.Handled = true;
            SelectedItem = null;
        }

        #endregion Context sensitive menus (commands)

        public RelayCommand RefreshConfig
        {
            get
            {
                return new RelayCommand(DoRefreshConfig);
            }
        }

        public RelayCommand ViewLicense
        {
            get
            {
                return new RelayCommand(DoViewLicense);
            }
        }

        private void DoRefreshConfig()
        {
            Refresh();
        }

        private void DoViewLicense()
        {
            // Passes the request to the license manager's dialog.
            _container.GetRequiredService<ILicenseManager>().UpdateLicenseDialog();
        }

        public static SitecoreModuleExplorerViewModel Create()
        {
            return AutoPropertyProxy.Allocate<SitecoreModuleExplorerViewModel>();
        }

    }
}
