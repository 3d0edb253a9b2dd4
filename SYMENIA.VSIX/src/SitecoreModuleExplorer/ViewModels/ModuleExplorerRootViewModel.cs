/*
 * Root node of the module explorer tree: it mirrors one parsed configuration file into bindable
 * properties and writes edits back to the configuration model. MapSICConfigObject reads the parsed
 * JSON into the path, serialization settings, module globs and plugin list, and
 * UnMapSICConfigObject copies those values back into RootConfiguration. The glob and plugin
 * commands edit the observable collections and set IsDirty and the matching changed flag. When the
 * parsed file raises ResourceUpdated, the handler throttles the event, asks about unsaved edits,
 * and re-maps the file on the UI thread. MapSICConfigObject must succeed before the other members
 * hold meaningful values.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Newtonsoft.Json.Linq;
using SYMENIA.PermissiveParser.Models;
using SYMENIA.VSIX.Configuration.Models;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.Dialogs.Contracts;
using SYMENIA.VSIX.PermissiveParser.Models;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Editors;
using SYMENIA.VSIX.SitecoreModuleExplorer.Events;
using SYMENIA.WPFLibrary.Support;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    public abstract class ModuleExplorerRootViewModel : ModuleExplorerBaseViewModel, ISVSConfigMapper<SYMENIAConfiguration>
    {
        [NotificationProperty]
        public abstract string PhysicalPath { get; set; }

        [NotificationProperty]
        public abstract int DefaultMaxRelativeItemPathLength { get; set; }

        [NotificationProperty]
        public abstract string RelativeSerializationPath { get; set; }

        [NotificationProperty]
        public abstract ObservableCollection<string> ModuleGlobs { get; set; }

        /// <summary>
        /// Set by the glob commands; nothing in this class clears it, and mapping or unmapping
        /// leaves it as it is.
        /// </summary>
        public bool GlobPathsChanged { get; set; }

        [NotificationProperty]
        public abstract ObservableCollection<string> Plugins { get; set; }

        public bool PluginsChanged { get; set; }

        /// <summary>
        /// Starts at MinValue so the first ResourceUpdated event always passes the one-second
        /// throttle.
        /// </summary>
        private DateTime _lastEditorUpdate = DateTime.MinValue;
        private IVSIXService _vsixService;
        /// <summary>
        /// Holds the window that DoOpenEditor opened, so that CloseFrame can close it later.
        /// </summary>
        private EnvDTE.Window _currentWindow;

        [NotificationProperty]
        public abstract ObservableCollection<ModuleExplorerBaseViewModel> BrowsableSICElements { get; set; }

        public ModuleExplorerRootViewModel()
        {
            ModuleGlobs = new ObservableCollection<string>();
            Plugins = new ObservableCollection<string>();
            BrowsableSICElements = new ObservableCollection<ModuleExplorerBaseViewModel>();
            // Resolved once here, so the dialog commands and DoOpenEditor rely on the package
            // container existing when this instance is created.
            _vsixService = SVSVSIXPackage.Container?.GetService<IVSIXService>();
        }


        protected override void DoOpenEditor(object param)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Opens the file at PhysicalPath in the IDE and keeps the returned window for
            // CloseFrame.
            _currentWindow = _vsixService.GetDTE2().ItemOperations.OpenFile(PhysicalPath, @"{00000000-0000-0000-0000-000000000000}");
        }


        public SYMENIAConfiguration OriginalObject { get; set; }
        /// <summary>
        /// Matches by file path only: any configuration whose parsed root reports the same
        /// ParsedFilePath counts as this node's object.
        /// </summary>
        public bool IsObjectFor(SYMENIAConfiguration mappableObject)
        {
            Microsoft.Assumes.NotNull(mappableObject);
            return PhysicalPath == (mappableObject.PPRootConfiguration as ParsedSICConfigurationFileBase).ParsedFilePath;
        }

        public void CloseFrame()
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            if (_currentWindow != null)
            {
                // Closes without saving, so pending edits in that window are discarded; clearing
                // the field makes a second call do nothing.
                _currentWindow.Close(EnvDTE.vsSaveChanges.vsSaveChangesNo);
                _currentWindow = null;
            }
        }
        public void MapSICConfigObject(SYMENIAConfiguration sicConfigObject)
        {
            if (sicConfigObject == null)
            {
                return;
            }
            ThreadHelper.ThrowIfNotOnUIThread();

            if (sicConfigObject.PPRootConfiguration != null)
            {
                // Subscribes only when the parsed root differs from the one already held, so
                // re-mapping the same object (RevertModel, or the update handler) does not add a
                // second handler.
                if (OriginalObject?.PPRootConfiguration != sicConfigObject.PPRootConfiguration)
                {
                    sicConfigObject.PPRootConfiguration.ResourceUpdated += ParsedRootConfiguration_ResourceUpdated;
                }
            }
            // Stored before the parse check, so RevertModel can retry the same object after its
            // JSON becomes valid again.
            OriginalObject = sicConfigObject;

            var fullyParsedObject = sicConfigObject.PPRootConfiguration?.FullyParsedObject;
            // With no parsed object the node is flagged invalid and keeps its previous values.
            if (fullyParsedObject == null)
            {
                InvalidJSONFormat = true;
                return;
            }
            InvalidJSONFormat = false;
            PhysicalPath = (sicConfigObject.PPRootConfiguration as ParsedSICConfigurationFileBase).ParsedFilePath;
            // Reads the "serialization" section, which must carry both the path and the maximum
            // length keys.
            var serializationValues = fullyParsedObject["serialization"];
            RelativeSerializationPath = (string)serializationValues["defaultModuleRelativeSerializationPath"];
            DefaultMaxRelativeItemPathLength = (int)serializationValues["defaultMaxRelativeItemPathLength"];
            var moduleGlobs = fullyParsedObject["modules"] as JArray;
            ModuleGlobs.Clear();
            foreach (var item in moduleGlobs)
            {
                ModuleGlobs.Add((string)item);
            }

            var pluginsValues = fullyParsedObject["plugins"] as JArray;
            Plugins.Clear();
            foreach (var item in pluginsValues ?? new JArray())
            {
                var value = (string)item;
                Plugins.Add(value.Replace("@", " v."));
            }
            // Freshly mapped values count as unchanged.
            IsDirty = false;
        }

        private void ParsedRootConfiguration_ResourceUpdated(object sender, EventArgs e)
        {
            // Throttle: events within 1000 ms of the last accepted one are dropped; for example,
            // events at 0, 400 and 1200 ms lead to handling at 0 and 1200. The timestamp is
            // updated before the prompt, so a second event within a second is also ignored.
            if (DateTime.Now.Subtract(_lastEditorUpdate).TotalMilliseconds < 1000)
            {
                return;
            }
            _lastEditorUpdate = DateTime.Now;
            if (IsDirty)
            {
                var result = SVSVSIXPackage.Container.GetService<IVSIXService>().YesNoQuestionMessageBox(Resources.UnsavedChanges, "Sitecore.json");
                // Answering yes keeps the user's edits and skips the reload; any other answer
                // discards them by re-mapping.
                if (result == VSConstants.MessageBoxResult.IDYES)
                {
                    return;
                }
            }
            // The reload runs on the main thread because MapSICConfigObject requires the UI
            // thread; the sender becomes the new parsed root before mapping.
            Task.Run(async () =>
            {
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                OriginalObject.PPRootConfiguration = (VSIXRootConfig)sender;
                MapSICConfigObject(OriginalObject);
            });
        }

        public void RevertModel()
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Discards edits by re-reading the stored configuration; IsDirty is then cleared by
            // the mapping.
            MapSICConfigObject(OriginalObject);
        }

        public void UnMapSICConfigObject()
        {
            if(OriginalObject == null)
            {
                return;
            }
            // Writes into RootConfiguration; IsDirty and the changed flags are left untouched.
            OriginalObject.RootConfiguration.Serialization.DefaultMaxRelativeItemPathLength = DefaultMaxRelativeItemPathLength;
            OriginalObject.RootConfiguration.Serialization.DefaultModuleRelativeSerializationPath = RelativeSerializationPath;
            // ToList takes a snapshot, so later edits to the observable collections reach the
            // model only on the next call.
            OriginalObject.RootConfiguration.Modules = new System.Collections.ObjectModel.ReadOnlyCollection<string>(ModuleGlobs.ToList());
            OriginalObject.RootConfiguration.Plugins = new System.Collections.ObjectModel.ReadOnlyCollection<string>(Plugins.Select(p => p.Replace(" v.", "@")).ToList());
        }

        public RelayCommand AddGlob
        {
            get
            {
                // Each read of a command property builds a new RelayCommand.
                return new RelayCommand(DoAddGlob);
            }
        }

        public RelayCommand RemoveGlob
        {
            get
            {
                return new RelayCommand(DoRemoveGlob, CanRemoveGlob);
            }
        }

        public RelayCommand AddPlugin
        {
            get
            {
                return new RelayCommand(DoAddPlugin);
            }
        }

        public RelayCommand RemovePlugin
        {
            get
            {
                return new RelayCommand(DoRemovePlugin, CanRemovePlugin);
            }
        }

        private void DoAddGlob()
        {
            var viewModel = AutoPropertyProxy.Allocate<NewGlobPathViewModel>();
            var dialogContent = new NewSitecoreModuleExplorerElement
            {
                DataContext = AutoPropertyProxy.Allocate<NewSitecoreModuleExplorerElementViewModel>(o => o.ElementViewModel = viewModel),
                Title = "New Glob Path"
            };
            var result = _vsixService.ShowDialog(dialogContent);
            // The glob is added only when the dialog result is 1 and the path is non-empty.
            if (result == 1 && !string.IsNullOrEmpty(viewModel.NewGlobPath))
            {
                ModuleGlobs.Add(viewModel.NewGlobPath);
                GlobPathsChanged = true;
                IsDirty = true;
            }
        }
        private void DoRemoveGlob(object parameter)
        {
            // Removing a value that is not in the list changes nothing, but the node is still
            // marked dirty.
            ModuleGlobs.Remove(parameter as string);
            GlobPathsChanged = true;
            IsDirty = true;
        }
        private bool CanRemoveGlob(object parameter)
        {
            return parameter != null;
        }

        private void DoAddPlugin()
        {
            var viewModel = AutoPropertyProxy.Allocate<NewPluginViewModel>();
            var dialogContent = new NewSitecoreModuleExplorerElement
            {
                DataContext = AutoPropertyProxy.Allocate<NewSitecoreModuleExplorerElementViewModel>(o => o.ElementViewModel = viewModel),
                Title = "New Plugin"
            };
            var result = _vsixService.ShowDialog(dialogContent);
            if (result == 1 && !string.IsNullOrEmpty(viewModel.NewPluginName) && !string.IsNullOrEmpty(viewModel.NewPluginVersion))
            {
                Plugins.Add(viewModel.NewPluginName + " v." + viewModel.NewPluginVersion);
                PluginsChanged = true;
                IsDirty = true;
            }
        }
        private void DoRemovePlugin(object parameter)
        {
            Plugins.Remove(parameter as string);
            PluginsChanged = true;
            IsDirty = true;
        }
        private bool CanRemovePlugin(object parameter)
        {
            return parameter != null;
        }

        public RelayCommand ManagePlugins => new RelayCommand(DoManagePlugins);

        /// <summary>
        /// The plugin dialog over the listed plugins; OK replaces the list with the one it returns.
        /// </summary>
        private void DoManagePlugins()
        {
            // The dialog receives a copy of the list, so cancelling leaves Plugins unchanged.
            var viewModel = AutoPropertyProxy.Allocate<ModuleExplorerManagePluginsViewModel>(new object[] { Plugins.ToList() });
            if (_vsixService.ShowDialog(new ManagePluginsWindow { DataContext = viewModel }) == 1)
            {
                Plugins.Clear();
                // Entries are added exactly as the dialog returns them, without any format
                // conversion.
                viewModel.CurrentPlugins.ForEach(Plugins.Add);
                PluginsChanged = true;
                IsDirty = true;
            }
        }

        public static ModuleExplorerRootViewModel Create()
        {
            // The class is abstract and its notification properties have no body here, so
            // instances come only from AutoPropertyProxy.Allocate.
            return AutoPropertyProxy.Allocate<ModuleExplorerRootViewModel>();
        }
    }
}
