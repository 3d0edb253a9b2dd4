namespace SYMENIA.VSIX.SitecoreModuleExplorer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Threading;
    using SYMENIA.VSIX.Configuration.Models;
    using SYMENIA.VSIX.Contracts;
    using SYMENIA.VSIX.Extensions;
    using SYMENIA.VSIX.PermissiveParser.Contracts;
    using SYMENIA.VSIX.PermissiveParser.Events;
    using SYMENIA.VSIX.PermissiveParser.Models;
    using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
    using SYMENIA.VSIX.SitecoreModuleExplorer.Events;
    using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
    using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels.Users;
    using SYMENIA.WPFLibrary.Support;

    internal class SYMENIAConfigViewModelCache : ISVSConfigViewModelCache, IDisposable
    {
        public event ModuleChangeEventHandler ModuleAdded;

        public event ModuleChangeEventHandler ModuleRemoved;

        private object _rootModelLock = new object();
        private Dictionary<string, ModuleExplorerModuleViewModel> _modulesByPath = new Dictionary<string, ModuleExplorerModuleViewModel>();
        private object _modulesByPathLock = new object();
        private IServiceProvider _container;
        private ModuleExplorerRootViewModel _root;
        private ModuleExplorerModulesViewModel _modulesViewModel;
        private ModuleExplorerEnvironmentsViewModel _environmentsViewModel;
        private ModuleExplorerPluginsViewModel _pluginsViewModel;
        /// <summary>
        /// Starts at zero so callers wait for the first load; every path through GetRootViewModel
        /// and RefreshCache releases it exactly once after taking it, keeping the count at most
        /// one.
        /// </summary>
        private SemaphoreSlim _cacheLoadComplete = new SemaphoreSlim(0, 1);
        private ILogger _logger;
        private IVSIXSVSStructureFileCache _fileCache;

        public SYMENIAConfigViewModelCache(IServiceProvider container)
        {
            this._container = container;
            this._logger = container.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(SYMENIAConfigViewModelCache));
            this._fileCache = container.GetRequiredService<IVSIXSVSStructureFileCache>();

            // need to handle file deleted to prevent component from getting stuck
            this._fileCache.FileDeleted += this.FileCache_FileDeleted;
        }

        private void SICRoot_ServiceDisposing(object sender, EventArgs e)
        {
            // The service whose configuration built this tree is going away, so its folder watches
            // and cached view models are dropped; the next GetRootViewModel call builds a new
            // root.
            this.ReleaseSerializedItemsWatchFolders();

            // wipe out current model data, as it's no longer valid
            this._root = null;
            this._modulesViewModel = null;
            this._environmentsViewModel = null;
            this._pluginsViewModel = null;
            this._modulesByPath.Clear();
            this._cacheLoadComplete = new SemaphoreSlim(0, 1);
        }

        /// <summary>
        /// Gets the root of the Explorer tree. Should never be disposed,
        /// as it refreshes entire tree in place, so that binding is
        /// maintained.
        /// </summary>
        /// <returns>The root of the Explorer Tree.</returns>
        public ModuleExplorerRootViewModel GetRootViewModel()
        {
            if (this._root is null)
            {
                lock (this._rootModelLock)
                {
                    if (this._root is null)
                    {
                        ISVSService sicService = this._container.GetService<ISVSService>();
                        if (sicService is null)
                        {
                            // normal when VS is initializing, as VSPackage is not yet loaded
                            return null;
                        }

                        sicService.ServiceDisposing += this.SICRoot_ServiceDisposing;

                        this._root = AutoPropertyProxy.Allocate<ModuleExplorerRootViewModel>();
                        // Marked read-only until mapping finishes so RefreshCache skips its work
                        // while the first load is still running.
                        this._root.ModelReadOnly = true;

                        // Fire and forget: the root is returned empty at once and filled in on the
                        // UI thread once the configuration arrives, so bindings to this instance
                        // update in place.
                        ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
                        {
                            await Task.Run(async () =>
                            {
                                try
                                {
                                    // Forces a fresh configuration read rather than reusing a
                                    // cached one.
                                    SYMENIAConfiguration sicConfig = await sicService.GetConfigurationAsync(getSerializationConfiguration: false).ConfigureAwait(false);

                                    // Below code must run on the UI Thread
                                    await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                                    await this.MapConfigToRootAsync(sicConfig);
                                    this._root.ModelReadOnly = false;
                                }
                                catch (Exception ex)
                                {
                                    this._logger.LogError(ex, "Failed to map SIC Configuration");
                                }
                                finally
                                {
                                    // Always released, even when mapping fails, so waiters in
                                    // LoadCacheAsync and RefreshCache are not left blocked.
                                    this._cacheLoadComplete.Release();
                                }
                            }).ConfigureAwait(false);
                        });

                        return this._root;
                    }
                }
            }

            return this._root;
        }

        public async Task<ModuleExplorerModuleViewModel> GetModuleByFilenameAsync(string moduleFilePath)
        {
            await this.LoadCacheAsync().ConfigureAwait(false);

            lock (this._modulesByPathLock)
            {
                // Keys are upper-cased full paths, so lookups match without regard to case; the
                // caller's path must use the same separators as the stored key.
                if (this._modulesByPath.TryGetValue(moduleFilePath.ToUpperInvariant(), out ModuleExplorerModuleViewModel module))
                {
                    return module;
                }
            }

            return null;
        }

        private async Task LoadCacheAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            // Just need to create the root of the tree to trigger the loading
            if (this.GetRootViewModel() is null)
            {
                return;
            }

            // The semaphore starts at zero with a maximum of one, so this wait blocks until the
            // first load releases it; releasing again right after lets every later caller pass
            // straight through.
            await this._cacheLoadComplete.WaitAsync().ConfigureAwait(true);

            // once all loading is complete, we can release the semaphore
            // so that we don't have an extra unreleased semaphore to take
            // up resources for the lifetime of the Visual Studio process
            this._cacheLoadComplete.Release();
        }

        /// <summary>
        /// Public method to refresh cache. Normally called from Explorer:
        /// when Explorer reloads after ISVSService is brought up, this method
        /// is used as subscriber on the ConfigChanged event.
        /// </summary>
        public void RefreshCache()
        {
            ISVSService sicService = this._container.GetService<ISVSService>();
            // Nothing to refresh before the first load has built the root, and while it is still
            // loading the first load's result would be overwritten.
            if (sicService == null || this._root == null || this._root.ModelReadOnly)
            {
                return;
            }

            ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {
                // Do this even in the Fire and Forget to make sure if Refresh
                // is called before a load is complete, actual refresh waits.
                // Also serves a memory barrier
                await this._cacheLoadComplete.WaitAsync().ConfigureAwait(false);

                try
                {
                    SYMENIAConfiguration sicConfig = await sicService.GetConfigurationAsync(getSerializationConfiguration: false).ConfigureAwait(false);

                    // Below code must run on the UI Thread
                    await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                    await this.MapConfigToRootAsync(sicConfig);
                    this._root.ModelReadOnly = false;
                }
                catch (Exception ex)
                {
                    this._logger.LogError(ex, "Failed to map SIC Configuration");
                }
                finally
                {
                    this._cacheLoadComplete.Release();
                }
            });
        }

        /// <summary>
        /// Keeps the module list in step with deleted module files so a removed file does not leave
        /// a stale entry behind.
        /// </summary>
        private void FileCache_FileDeleted(object sender, FileDeletedEventArgs args)
        {
            // both cache and the viewmodels use Ordinals to compare case-insensitively
            string deletedFilePath = args.DeletedFilePath.ToUpperInvariant();
            lock (this._modulesByPathLock)
            {
                if (this._modulesByPath.TryGetValue(deletedFilePath, out ModuleExplorerModuleViewModel moduleViewModel))
                {
                    // If no load has created the modules view model yet, the dictionary is empty,
                    // so this line is not reached with a null collection.
                    this._modulesViewModel.Modules.Remove(moduleViewModel);
                    this._modulesByPath.Remove(deletedFilePath);

                    ModuleRemoved?.Invoke(this, new ModuleChangeEventArgs
                    {
                        Module = moduleViewModel.OriginalObject
                    });
                }
            }
        }

        private async Task MapConfigToRootAsync(SYMENIAConfiguration sicConfig)
        {
            // need to always be on UI Thread as parts of tree are bound to UI controls
            // and can only be modified on UI thread.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            // mapping and caching will cause many binding events to propagate
            // and that takes time because controls are creating storyboards
            this._root.MapSICConfigObject(sicConfig);
            // Cleared here as well as by the callers so the tree is editable before modules and
            // items are refreshed.
            this._root.ModelReadOnly = false;

            // Modules must be refreshed first, because the serialized-item watches below walk the
            // modules view model this step creates.
            await this.RefreshModulesAsync(sicConfig).ConfigureAwait(true);

            RefreshSerializedItems(sicConfig);
            RefreshEnvironments(sicConfig);
            RefreshPlugins(sicConfig);
            RefreshRoleAndUserFiles();
        }

        /// <summary>
        /// Fills each role and user predicate of the modules with the files of the roles or users it matches,
        /// and fills them again when the module's roles or users folder changes.
        /// </summary>
        private void RefreshRoleAndUserFiles()
        {
            foreach (ModuleExplorerModuleViewModel module in this._modulesViewModel.Modules.Where(m => !m.FromPackage))
            {
                RefreshPredicateFiles(module);
                this._fileCache.WatchSerializedFileDirectory(module.RoleContainer.RoleFolderPath, _ => RefreshPredicateFiles(module));
                this._fileCache.WatchSerializedFileDirectory(module.UserContainer.UserFolderPath, _ => RefreshPredicateFiles(module));
            }
        }

        private static void RefreshPredicateFiles(ModuleExplorerModuleViewModel module)
        {
            foreach (ModuleExplorerRolePredicateViewModel role in module.RoleContainer.Roles)
            {
                role.Files = new ObservableCollection<ModuleExplorerRoleViewModel>(GetPredicateFiles(role.RoleFolderPath, role.IsFileInPredicate)
                    .Select(f => AutoPropertyProxy.Allocate<ModuleExplorerRoleViewModel>(o => o.Name = Path.GetFileNameWithoutExtension(f), f)));
            }
            foreach (ModuleExplorerUserPredicateViewModel user in module.UserContainer.Users)
            {
                user.Files = new ObservableCollection<ModuleExplorerUserViewModel>(GetPredicateFiles(user.UserFolderPath, user.IsFileInPredicate)
                    .Select(f => AutoPropertyProxy.Allocate<ModuleExplorerUserViewModel>(o => o.Name = Path.GetFileNameWithoutExtension(f), f)));
            }
        }

        /// <summary>
        /// A role or user "domain\name" is stored as domain/name.yml under the folder (as the service writes it).
        /// </summary>
        private static IEnumerable<string> GetPredicateFiles(string folderPath, Func<string, string, bool> isFileInPredicate) =>
            Directory.Exists(folderPath)
                ? Directory.GetFiles(folderPath, "*.yml", SearchOption.AllDirectories)
                    .Where(f => isFileInPredicate(Path.GetFileName(Path.GetDirectoryName(f)), Path.GetFileNameWithoutExtension(f)))
                : Enumerable.Empty<string>();

        private void RefreshSerializedItems(SYMENIAConfiguration sicConfig)
        {
            // cache all the serialized items on module includes
            ModuleExplorerModulesViewModel modulesModel = this._root.BrowsableSICElements.OfType<ModuleExplorerModulesViewModel>().FirstOrDefault();
            if (modulesModel is not null)
            {
                foreach (ModuleExplorerModuleViewModel module in modulesModel.Modules)
                {
                    foreach (ModuleExplorerIncludeViewModel include in module.Includes)
                    {
                        // make sure children is up to date
                        if (Directory.Exists(include.PhysicalPath) &&
                            Directory.GetFiles(include.PhysicalPath).Any())
                        {
                            // Added only once per include, so repeated refreshes do not duplicate
                            // the node.
                            if (!include.ChildContainers.OfType<ModuleExplorerSerializedItemsViewModel>().Any())
                            {
                                var container = AutoPropertyProxy.Allocate<ModuleExplorerSerializedItemsViewModel>(include.PhysicalPath);
                                container.FromPackage = include.FromPackage;

                                include.ChildContainers.Add(container);
                            }
                        }
                        else
                        {
                            // remove it, path doesn't exist. Base Refresh will do this too,
                            // but then fails to watch the path.
                            ModuleExplorerSerializedItemsViewModel serItems = include.ChildContainers.OfType<ModuleExplorerSerializedItemsViewModel>().FirstOrDefault();

                            if (serItems is not null)
                            {
                                serItems.FromPackage = include.FromPackage;
                                include.ChildContainers.Remove(serItems);
                            }
                        }
                    }

                    // One watch per module, on its serialization folder; the callback finds the
                    // include whose folder contains the changed path and refreshes the
                    // matching item.
                    if (module.Includes.Any())
                    {
                        this._fileCache.WatchSerializedFileDirectory(GetModuleSerializationPath(sicConfig, module), folderPath =>
                        {
                            // Matched on the include path,
                            // case-insensitively; the longest include path that matches wins.
                            ModuleExplorerIncludeViewModel include = module.Includes.Where(i => folderPath.StartsWith(i.PhysicalPath, StringComparison.InvariantCultureIgnoreCase)).OrderByDescending(i => i.PhysicalPath.Length).FirstOrDefault();
                            ModuleExplorerSerializedItemsViewModel serItemsCache = include?.ChildContainers.OfType<ModuleExplorerSerializedItemsViewModel>().FirstOrDefault();
                            if (serItemsCache is not null)
                            {
                                foreach (ModuleExplorerItemViewModel item in serItemsCache.Items)
                                {
                                    this.RefreshChangedItem(folderPath, item);
                                }
                            }
                        });
                    }
                }
            }
        }

        private static string GetModuleSerializationPath(SYMENIAConfiguration sicConfig, ModuleExplorerModuleViewModel module)
        {
            // A module's own serialization path takes precedence; without one the configuration's
            // default relative path is used. Both are relative to the folder of the module file.
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(module.PhysicalPath), module.SerializationPath ?? sicConfig.RootConfiguration.Serialization.DefaultModuleRelativeSerializationPath);
        }

        private void RefreshChangedItem(string folderPath, ModuleExplorerItemViewModel item)
        {
            // The comparison is to the raw folder path, so it only matches when the caller passes
            // an upper-cased path.
            if (item.FolderPath.ToUpperInvariant() == folderPath)
            {
                item.RefreshChildren();
            }
            else
            {
                foreach (ModuleExplorerItemViewModel child in item.Items)
                {
                    // Only descends into children whose folder is a prefix of the changed path, so
                    // unrelated branches are not walked.
                    if (folderPath.StartsWith(child.FolderPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.RefreshChangedItem(folderPath, child);
                    }
                }
            }
        }

        private async Task RefreshModulesAsync(SYMENIAConfiguration sicConfig)
        {
            // cache all the parsed SIC files, so we can use both
            // the View Models and the cache
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            lock (this._modulesByPathLock)
            {
                if (this._modulesViewModel is null)
                {
                    this._modulesViewModel = AutoPropertyProxy.Allocate<ModuleExplorerModulesViewModel>();
                    this._root.BrowsableSICElements.Add(this._modulesViewModel);
                }

                // Begins with every cached path; each module still in the configuration is removed
                // below, so what is left is modules that have gone.
                HashSet<string> modulesInCacheButNotConfig = new HashSet<string>(this._modulesByPath.Keys);
                List<string> knownModulesInConfig = sicConfig.PPRootConfiguration.Modules.Select(m => m.ModuleNamespace).ToList();

                foreach (VSIXModuleConfig module in sicConfig.PPRootConfiguration.Modules)
                {
                    // if it's still in the config, remove from the list
                    modulesInCacheButNotConfig.Remove(module.ParsedFilePath.Replace('/', '\\').ToUpperInvariant());

                    // make sure ViewModel exists, even if it's an orphan
                    ModuleExplorerModuleViewModel moduleViewModel = this.GetOrCreateModuleViewModel(this._modulesViewModel, module);
                    moduleViewModel.MapSICConfigObject(module);
                    // Every module gets the full list of namespaces in the configuration,
                    // including its own.
                    moduleViewModel.AddKnownModules(knownModulesInConfig);
                }

                // remove cache entires for modules not in current config
                foreach (string pathToRemove in modulesInCacheButNotConfig)
                {
                    // Keys come from the dictionary's own key set, and nothing else removes
                    // entries before this point, so the indexer finds each one.
                    ModuleExplorerModuleViewModel moduleViewModel = this._modulesByPath[pathToRemove];
                    this._fileCache.UnWatchSerializedFileDirectory(GetModuleSerializationPath(sicConfig, moduleViewModel));
                    this._modulesViewModel.Modules.Remove(moduleViewModel);
                    this._modulesByPath.Remove(pathToRemove);

                    this.ModuleRemoved?.Invoke(this, new ModuleChangeEventArgs
                    {
                        Module = moduleViewModel.OriginalObject
                    });
                }

                // resort the modules every time in case paths changed, but don't
                // use the sorted modules dictionary as that tracks additions, which
                // is a higher level of functionality that gets killed if using
                // the auto sorted dictionary
                List<ModuleExplorerModuleViewModel> modules = new List<ModuleExplorerModuleViewModel>(this._modulesViewModel.Modules);
                // Cleared and refilled instead of sorted in place so bound controls see the new
                // order through the collection's notifications.
                this._modulesViewModel.Modules.Clear();
                foreach (ModuleExplorerModuleViewModel module in modules.OrderBy(m => m.ModuleNamespace))
                {
                    this._modulesViewModel.Modules.Add(module);
                }
            }

            // Runs outside the lock because it awaits; it still adds to the dictionary, so it
            // depends on staying on the UI thread.
            await this.AddPackageModulesAsync(this._modulesViewModel.Modules).ConfigureAwait(true);
        }

        private async Task AddPackageModulesAsync(System.Collections.ObjectModel.ObservableCollection<ModuleExplorerModuleViewModel> modules)
        {
            ISVSService sicService = this._container.GetService<ISVSService>();
            try
            {
                // Fetch packageData for building up the SIC tree
                SYMENIAConfiguration sicConfig = await sicService.GetConfigurationAsync(getSerializationConfiguration: true).ConfigureAwait(true);
                var knownModulePaths = new HashSet<string>(modules.Select(m => m.PhysicalPath.ToUpperInvariant()));
                // Only package modules not already shown are added, matched by normalized path
                // against the physical paths of existing modules.
                foreach (var module in sicConfig.SerializationModuleConfigurations.Where(m => !knownModulePaths.Contains(m.SourceIdentifier.NormalizeSourceIdentifierPath())))
                {
                    // ViewModel auto binds to cache changes via property subscription, so
                    // as items are modified, it automatically updates tree and cache is automatically
                    // kept up to date
                    var moduleViewModel = AutoPropertyProxy.Allocate<ModuleExplorerModuleViewModel>(this._root, module);
                    modules.Add(moduleViewModel);
                    // Dictionary.Add throws on a duplicate key, which the catch below only logs,
                    // so any remaining package modules are skipped for this pass.
                    this._modulesByPath.Add(module.SourceIdentifier.NormalizeSourceIdentifierPath(), moduleViewModel);
                }
            }
            catch (Exception ex)
            {
                // Logged at information level because a parse error here only hides package
                // modules; the rest of the tree is still built.
                this._logger.LogInformation($"Error parsing configuration {ex.Message}. Package modules will not show up in tree until this error is fixed.");
            }
        }

        private ModuleExplorerModuleViewModel GetOrCreateModuleViewModel(ModuleExplorerModulesViewModel modulesRoot, VSIXModuleConfig module)
        {
            // uses fixed path because that's the format the caches uses, and
            // ordinal comparison means this is case-insensitive
            string modulePath = module.ParsedFilePath.Replace('/', '\\').ToUpperInvariant();
            if (!this._modulesByPath.TryGetValue(modulePath, out ModuleExplorerModuleViewModel moduleViewModel))
            {
                moduleViewModel = AutoPropertyProxy.Allocate<ModuleExplorerModuleViewModel>(oModule =>
                {
                    oModule.PhysicalPath = modulePath;
                }, this._root);
                
                modulesRoot.Modules.Add(moduleViewModel);
                this._modulesByPath.Add(modulePath, moduleViewModel);

                // Raised only for a newly created view model, not for one found in the cache, so
                // listeners hear about each module once.
                this.ModuleAdded?.Invoke(this, new ModuleChangeEventArgs
                {
                    Module = module
                });
            }

            return moduleViewModel;
        }

        private void RefreshEnvironments(SYMENIAConfiguration sicConfig)
        {
            if (this._environmentsViewModel is null)
            {
                this._environmentsViewModel = AutoPropertyProxy.Allocate<ModuleExplorerEnvironmentsViewModel>();
                this._root.BrowsableSICElements.Add(this._environmentsViewModel);
            }

            // Keyed by environment name; ToDictionary throws if two view models share a name.
            // Entries left after the loop are environments no longer in the configuration.
            Dictionary<string, ModuleExplorerEnvironmentViewModel> envsNotUpdated = this._environmentsViewModel.Environments.ToDictionary(k => k.EnvironmentName, v => v);
            foreach (Sitecore.DevEx.Configuration.Models.EnvironmentConfiguration env in sicConfig.RootConfiguration.Environments.Values)
            {
                if (!envsNotUpdated.TryGetValue(env.Name, out ModuleExplorerEnvironmentViewModel envViewModel))
                {
                    envViewModel = AutoPropertyProxy.Allocate<ModuleExplorerEnvironmentViewModel>(this._root);
                    this._environmentsViewModel.Environments.Add(envViewModel);
                }

                envViewModel.MapSICConfigObject(env);
                envsNotUpdated.Remove(env.Name);
            }

            foreach (ModuleExplorerEnvironmentViewModel deletedEnvironment in envsNotUpdated.Values)
            {
                this._environmentsViewModel.Environments.Remove(deletedEnvironment);
            }

            // resort the modules every time in case paths changed, but don't
            // use the sorted modules dictionary as that tracks additions, which
            // is a higher level of functionality that gets killed if using
            // the auto sorted dictionary
            List<ModuleExplorerEnvironmentViewModel> environments = new List<ModuleExplorerEnvironmentViewModel>(this._environmentsViewModel.Environments);
            this._environmentsViewModel.Environments.Clear();
            foreach (ModuleExplorerEnvironmentViewModel env in environments.OrderBy(e => e.EnvironmentName))
            {
                this._environmentsViewModel.Environments.Add(env);
            }
        }

        public ModuleExplorerEnvironmentViewModel GetEnvironmentByName(string environmentName)
        {
            ModuleExplorerEnvironmentsViewModel environmentsModel = this._root.BrowsableSICElements.OfType<ModuleExplorerEnvironmentsViewModel>().FirstOrDefault();
            if (environmentsModel is null)
            {
                return null;
            }

            return environmentsModel.Environments.Where(e => e.EnvironmentName == environmentName).FirstOrDefault();
        }

        private void RefreshPlugins(SYMENIAConfiguration sicConfig)
        {
            if (this._pluginsViewModel is null)
            {
                this._pluginsViewModel = AutoPropertyProxy.Allocate<ModuleExplorerPluginsViewModel>(this._root);
                this._root.BrowsableSICElements.Add(this._pluginsViewModel);
            }

            // Plugins are rebuilt from scratch every time, since they carry no state worth
            // keeping.
            this._pluginsViewModel.Plugins.Clear();
            foreach (string plugin in sicConfig.RootConfiguration.Plugins)
            {
                this._pluginsViewModel.Plugins.Add(AutoPropertyProxy.Allocate<ModuleExplorerPluginViewModel>(o =>
                {
                    o.PluginName = plugin.Replace("@", " v.");
                }, this._root));
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releasing watches first stops callbacks from reaching view models of a disposed
                // cache.
                this.ReleaseSerializedItemsWatchFolders();

                this._cacheLoadComplete?.Dispose();
            }
        }

        private void ReleaseSerializedItemsWatchFolders()
        {
            this._fileCache.UnWatchAllSerializationDirectories();
        }
    }

}
