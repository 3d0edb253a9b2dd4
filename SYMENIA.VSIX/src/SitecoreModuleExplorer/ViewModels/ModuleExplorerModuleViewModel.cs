/*
 * Presents one serialization module as an editable node in the module explorer. The node is backed
 * either by a parsed module file (VSIXModuleConfig) or, read-only, by a package
 * SerializationModuleConfiguration. MapSICConfigObject reads the parsed JSON through
 * MapFromJObject to fill the namespace, description, path, reference checklist, includes and role
 * and user predicates. UnMapSICConfigObject writes those same keys back into that same parsed
 * object through MapToJObject. The reference list merges module names reported by the shared cache
 * and AddKnownModules with names read from the file: Checked marks what the file lists, and
 * UnknownModuleName marks names no known module supplies. Mapping, reverting and closing editors
 * must run on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using EnvDTE;
using EnvDTE80;
using Microsoft;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using SYMENIA.PermissiveParser.Models;
using SYMENIA.VSIX.Configuration.Models;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.JSON;
using SYMENIA.VSIX.PermissiveParser.Models;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Events;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels.Users;
using Sitecore.DevEx.Serialization.Models.Users;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    /// <summary>
    /// The class is abstract and its notification properties have no bodies, so instances are built
    /// through AutoPropertyProxy.Allocate, as Create does, rather than with new.
    /// </summary>
    public abstract class ModuleExplorerModuleViewModel : ModuleExplorerBaseViewModel, ISVSConfigMapper<VSIXModuleConfig>
    {
        private IVSIXService _vsixService;
        /// <summary>
        /// Window opened by DoOpenEditor; CloseFrame closes it without saving and clears it.
        /// </summary>
        private Window _currentWindow;

        /// <summary>
        /// The parsed module file currently mapped, exposed as OriginalObject. Only
        /// MapSICConfigObject sets it, so it stays null for a module built from a package. Its
        /// ModuleUpdated event is subscribed only while it is the current config.
        /// </summary>
        private VSIXModuleConfig _moduleConfig;

        [NotificationProperty]
        public abstract string ModuleNamespace { get; set; }

        [NotificationProperty]
        public abstract string PhysicalPath { get; set; }

        [NotificationProperty]
        public abstract string Description { get; set; }

        [NotificationProperty]
        public abstract ObservableCollection<ModuleReferenceCheckListItem> References { get; set; }

        [NotificationProperty]
        public abstract string SerializationPath { get; set; }

        [NotificationProperty]
        public abstract ObservableCollection<ModuleExplorerIncludeViewModel> Includes { get; set; }
        public ModuleExplorerRootViewModel Owner { get; set; }

        /// <summary>
        /// The module's "roles" and "users" predicates, each under its own tree node.
        /// </summary>
        public ModuleExplorerRoleContainerViewModel RoleContainer { get; }

        public ModuleExplorerUserContainerViewModel UserContainer { get; }

        /// <summary>
        /// Time of the last write by UnMapSICConfigObject or the last accepted outside update.
        /// ModuleConfig_ModuleUpdated ignores events within 1000 ms of it. Starting at MinValue
        /// means the first event is never ignored.
        /// </summary>
        private DateTime _lastEditorUpdate = DateTime.MinValue;

        public ModuleExplorerModuleViewModel(ModuleExplorerRootViewModel owner)
        {
            Owner = owner;
            References = new ObservableCollection<ModuleReferenceCheckListItem>();
            Includes = new ObservableCollection<ModuleExplorerIncludeViewModel>();
            RoleContainer = AutoPropertyProxy.Allocate<ModuleExplorerRoleContainerViewModel>(this);
            UserContainer = AutoPropertyProxy.Allocate<ModuleExplorerUserContainerViewModel>(this);
            // With no container, both services stay null and the cache events are not subscribed.
            _vsixService = SVSVSIXPackage.Container?.GetService<IVSIXService>();
            ISVSConfigViewModelCache cacheService = SVSVSIXPackage.Container?.GetService<ISVSConfigViewModelCache>();
            if (cacheService != null)
            {
                // These handlers keep the reference checklist in step with modules added to or
                // removed from the shared cache while this node exists.
                cacheService.ModuleAdded += SICCache_ModuleAdded;
                cacheService.ModuleRemoved += SICCache_ModuleRemoved;
            }
        }

        /// <summary>
        /// Builds a read-only node from package data, so no module file is mapped and _moduleConfig
        /// stays null.
        /// </summary>
        public ModuleExplorerModuleViewModel(ModuleExplorerRootViewModel owner, SerializationModuleConfiguration packageModule) : this(owner)
        {
            Assumes.NotNull(packageModule);
            MapSICObjectToViewModel(packageModule);
            FromPackage = true;
        }

        private void SICCache_ModuleAdded(object sender, ModuleChangeEventArgs args)
        {
            AddModuleName(args.Module.ModuleNamespace);
        }

        private void SICCache_ModuleRemoved(object sender, ModuleChangeEventArgs args)
        {
            // SingleOrDefault relies on module names in References being unique; every adding
            // method here checks for an existing entry first.
            ModuleReferenceCheckListItem existingReference = References.Where(r => r.ModuleName == args.Module?.ModuleNamespace)
                .SingleOrDefault();
            if (existingReference != null)
            {
                // A checked reference is still listed in the file, so it stays and is only flagged
                // unknown. An unchecked one is just a suggestion and is removed.
                if (existingReference.Checked)
                {
                    existingReference.UnknownModuleName = true;
                    return;
                }
                References.Remove(existingReference);
            }
        }

        public void AddKnownModules(List<string> moduleNames)
        {
            // After adding every name, any entry equal to this module's own namespace is dropped.
            // AddModuleName skips that name, but mapping the file can still have added it.
            Assumes.NotNull(moduleNames);
            moduleNames.ForEach(s => AddModuleName(s));
            ModuleReferenceCheckListItem existingReference = References.Where(r => r.ModuleName == ModuleNamespace)
                .SingleOrDefault();
            if (existingReference != null)
            {
                References.Remove(existingReference);
            }
        }

        private void AddModuleName(string moduleNamespace)
        {
            // A module is never offered as a reference to itself.
            if (moduleNamespace == ModuleNamespace)
            {
                return;
            }
            ModuleReferenceCheckListItem existingReference = References.Where(r => r.ModuleName == moduleNamespace)
                .SingleOrDefault();

            if (existingReference == null)
            {
                existingReference = AutoPropertyProxy.Allocate<ModuleReferenceCheckListItem>(o => o.ModuleName = moduleNamespace);
                existingReference.PropertyChanged += ModuleReference_PropertyChanged;
                // Insert new reference alphabetically
                for(int i = 0; i != References.Count; i++)
                {
                    if(string.Compare(this.References[i].ModuleName, existingReference.ModuleName, StringComparison.InvariantCulture) > 0)
                    {
                        References.Insert(i, existingReference);
                        return;
                    }
                }
                References.Add(existingReference);
            }
            else
            {
                // A name read from the file and flagged unknown becomes known once a module with
                // that namespace appears.
                existingReference.UnknownModuleName = false;
            }
        }

        void ModuleReference_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only toggling a reference marks the module dirty; name and unknown-flag changes do
            // not.
            if (e.PropertyName == nameof(ModuleReferenceCheckListItem.Checked))
            {
                IsDirty = true;
            }
        }

        protected override void DoOpenEditor(object param)
        {
            IVSIXService vsixService = SVSVSIXPackage.Container.GetService<IVSIXService>();
            ThreadHelper.ThrowIfNotOnUIThread();
            // Opens the module file in the IDE and keeps the returned window so CloseFrame can
            // close it later.
            _currentWindow = vsixService.GetDTE2().ItemOperations.OpenFile(PhysicalPath, "{00000000-0000-0000-0000-000000000000}");
        }

        public VSIXModuleConfig OriginalObject
        {
            get
            {
                return _moduleConfig;
            }
        }

        public bool IsObjectFor(VSIXModuleConfig mappableObject)
        {
            // Matches only the config held in _moduleConfig, using its == comparison.
            return OriginalObject == mappableObject;
        }

        public void CloseFrame()
        {
            // Closes this editor and every include's editor. Changes left unsaved in those editor
            // windows are discarded.
            ThreadHelper.ThrowIfNotOnUIThread();
            if (_currentWindow != null)
            {
                _currentWindow.Close(vsSaveChanges.vsSaveChangesNo);
                _currentWindow = null;
            }
            foreach(ModuleExplorerIncludeViewModel includeViewModel in Includes)
            {
                includeViewModel.CloseFrame();
            }
        }

        public void MapSICConfigObject(VSIXModuleConfig moduleConfig)
        {
            Assumes.NotNull(moduleConfig);
            ThreadHelper.ThrowIfNotOnUIThread();
            // Handlers are swapped only when a different config arrives. Remapping the same
            // object, as RevertModel and the update handler do, therefore does not add a second
            // subscription.
            if (_moduleConfig != moduleConfig)
            {
                if (_moduleConfig != null)
                {
                    _moduleConfig.ModuleUpdated -= ModuleConfig_ModuleUpdated;
                }
                _moduleConfig = moduleConfig;
                _moduleConfig.ModuleUpdated += ModuleConfig_ModuleUpdated;
            }
            PhysicalPath = moduleConfig.ParsedFilePath;
            // Every reference is unchecked first, and the "references" array then rechecks the
            // ones the file lists. For example, if the file drops B, B stays in the list but
            // unchecked.
            References.ToList().ForEach(r => r.Checked = false);

            try
            {
                // The factory lambdas create the view models for new entries under includes, roles
                // and users. Each include is also linked back to this module.
                MapFromJObject.Process(moduleConfig.FullyParsedObject, config => config
                    .MapString("description", val => Description = val)
                    .MapString("namespace", val => ModuleNamespace = val)
                    .MapArray("references", ele => CreateOrUpdateModuleReference((string)ele))
                    .MapObject("items", itemsConfig => itemsConfig
                        .MapString("path", val => SerializationPath = val)
                        .Map("includes",Includes, () =>
                            {
                                ModuleExplorerIncludeViewModel includeViewModel = AutoPropertyProxy.Allocate<ModuleExplorerIncludeViewModel>(this);
                                includeViewModel.OwnerModule = this;
                                return includeViewModel;
                            }
                        )
                    )
                    .Map("roles", RoleContainer.Roles, () => AutoPropertyProxy.Allocate<ModuleExplorerRolePredicateViewModel>(this, RoleContainer))
                    .Map("users", UserContainer.Users, () => AutoPropertyProxy.Allocate<ModuleExplorerUserPredicateViewModel>(this, UserContainer))
                 );
            }
            catch (Exception ex)
            {
                // Properties mapped before the failure keep their new values. The node is flagged
                // as holding invalid JSON rather than throwing further.
                _vsixService?.HandleError(ex, "Error mapping module " + moduleConfig.ModuleNamespace + ".");
                InvalidJSONFormat = true;
            }
            // Dirty is cleared even after a failure, because the view now shows what was read from
            // the file.
            IsDirty = false;
        }

        /// <summary>
        /// A name the list lacks is added checked and flagged unknown, unless it contains "{" or
        /// "*". An existing entry is simply rechecked, so repeated names in the file create no
        /// duplicates.
        /// </summary>
        private void CreateOrUpdateModuleReference(string referenceName)
        {
            ModuleReferenceCheckListItem existingReference = References
                .Where(r => r.ModuleName == referenceName)
                .FirstOrDefault();
            if (existingReference == null)
            {
                existingReference = AutoPropertyProxy.Allocate<ModuleReferenceCheckListItem>(o =>
                    {
                        o.ModuleName = referenceName;
                        o.Checked = true;
                        o.UnknownModuleName = true;
                    });
                existingReference.PropertyChanged += ModuleReference_PropertyChanged;
                if (existingReference.ModuleName.Contains("{") || existingReference.ModuleName.Contains("*"))
                {
                    existingReference.UnknownModuleName = false;
                }
                References.Add(existingReference);
            }
            else
            {
                existingReference.Checked = true;
            }
        }

        private void MapSICObjectToViewModel(SerializationModuleConfiguration packageModule)
        {
            // Forward slashes in the source identifier become backslashes to form the file path.
            // The node is also made read-only, since package modules are not edited here.
            PhysicalPath = packageModule.SourceIdentifier.Replace("/", "\\");
            ModelReadOnly = true;
            ModuleNamespace = packageModule.Namespace;
            Description = packageModule.Description;
            SerializationPath = packageModule.Items.Path;
            foreach (string referenceName in packageModule.References)
            {
                CreateOrUpdateModuleReference(referenceName);
            }
            foreach (FilesystemTreeSpec spec in packageModule.Items.Includes)
            {
                Includes.Add(AutoPropertyProxy.Allocate<ModuleExplorerIncludeViewModel>(this, spec));
            }
            foreach (var role in packageModule.Roles)
            {
                RoleContainer.Roles.Add(AutoPropertyProxy.Allocate<ModuleExplorerRolePredicateViewModel>(this, role, RoleContainer));
            }
            foreach (var user in packageModule.Users())
            {
                UserContainer.Users.Add(AutoPropertyProxy.Allocate<ModuleExplorerUserPredicateViewModel>(this, user, UserContainer));
            }
        }

        private void ModuleConfig_ModuleUpdated(object sender, EventArgs e)
        {
            // Example: after UnMapSICConfigObject at time t, an event at t + 300 ms is ignored,
            // and one at t + 1500 ms is processed.
            if (DateTime.Now.Subtract(this._lastEditorUpdate).TotalMilliseconds < 1000)
            {
                // Ignore if we just made the update in the editor
                return;
            }
            // The timestamp is set before remapping, so further events within the next second are
            // ignored.
            _lastEditorUpdate = DateTime.Now;
            // If this dirty, show a message, else just update the view model.
            if (IsDirty)
            {
                // A Yes answer keeps the unsaved view model and skips the remap; any other answer
                // reloads from the file.
                if (SVSVSIXPackage.Container.GetService<IVSIXService>().YesNoQuestionMessageBox(Resources.UnsavedChanges, ModuleNamespace) == Microsoft.VisualStudio.VSConstants.MessageBoxResult.IDYES)
                {
                    return;
                }
            }
            // MapSICConfigObject throws off the UI thread, so the remap is queued and switches to
            // the main thread first.
            Task.Run(async () =>
            {
            // Needed make sure we are on the main thread before doCOM work
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                MapSICConfigObject((VSIXModuleConfig)sender);
            });
        }

        public void RevertModel()
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Remapping the held config discards view edits. The config's object must not be null,
            // since MapSICConfigObject asserts it.
            MapSICConfigObject(OriginalObject);
            IsDirty = false;
        }

        public void UnMapSICConfigObject()
        {
            // Set first so a ModuleUpdated that arrives within the next second is ignored instead
            // of remapping this node.
            _lastEditorUpdate = DateTime.Now;
            // Writes into the same FullyParsedObject that MapSICConfigObject read, so it needs
            // OriginalObject to have been mapped. Unchecked references give null instead of a name
            // value.
            MapToJObject.Process(OriginalObject.FullyParsedObject, config =>
                config.Map("description", Description)
                    .Map("namespace", ModuleNamespace)
                    .Map("references", References,
                        ele => ele.Checked ? new JValue(ele.ModuleName) : null
                    )
                    .Map("items", itemsConfig => itemsConfig
                        .Map("path", SerializationPath)
                        .Map("includes", Includes)
                    )
                    .Map("roles", RoleContainer.Roles)
                    .Map("users", UserContainer.Users)
            );
            // Remove obsolete references
            List<ModuleReferenceCheckListItem> referencesForDelete = new List<ModuleReferenceCheckListItem>(References.Where(r => !r.Checked && r.UnknownModuleName));
            // An entry that is both unchecked and unknown is no longer in the file and belongs to
            // no known module, so nothing would bring it back.
            referencesForDelete.ForEach(r => References.Remove(r));
            // Clear the selection of the includes.
            Includes.ToList().ForEach(i => i.Checked = false);
        }

        /// <summary>
        /// Each property access builds a new command object around these handlers.
        /// </summary>
        public RelayCommand AddReference => new RelayCommand(DoAddReference);

        public RelayCommand AddInclude => new RelayCommand(DoAddInclude);

        public RelayCommand RemoveInclude => new RelayCommand(DoRemoveInclude, CanRemoveInclude);

        public RelayCommand AddRule => new RelayCommand(DoAddRule, CanAddRule);

        public RelayCommand AddRole => new RelayCommand(() => AddPredicate(RoleContainer.Roles, AutoPropertyProxy.Allocate<ModuleExplorerRolePredicateViewModel>(this, RoleContainer), "New Module Role"));

        public RelayCommand RemoveRole => new RelayCommand(param => RemovePredicate(RoleContainer.Roles, param as ModuleExplorerRolePredicateViewModel));

        public RelayCommand AddUser => new RelayCommand(() => AddPredicate(UserContainer.Users, AutoPropertyProxy.Allocate<ModuleExplorerUserPredicateViewModel>(this, UserContainer), "New Module User"));

        public RelayCommand RemoveUser => new RelayCommand(param => RemovePredicate(UserContainer.Users, param as ModuleExplorerUserPredicateViewModel));

        public RelayCommand MoveIncludeUp => new RelayCommand(DoMoveIncludeUp, CanMoveIncludeUp);

        public RelayCommand MoveIncludeDown => new RelayCommand(DoMoveIncludeDown, CanMoveIncludeDown);

        /// <summary>
        /// Each checked include swaps order with the unchecked include before it. The swap partner
        /// is not advanced after a swap, so a checked block moves up as a unit. Example: orders A1,
        /// B2, C3 with B and C checked give B1, A2, then C2, A3, and the final order is B, C, A. A
        /// checked item at the top has no partner and stays put.
        /// </summary>
        private void DoMoveIncludeUp()
        {
            ModuleExplorerIncludeViewModel swapableInclude = null;
            foreach(ModuleExplorerIncludeViewModel include in Includes)
            {
                if (include.Checked && swapableInclude != null && !swapableInclude.Checked)
                {
                    include.ObjectOrder -= 1;
                    swapableInclude.ObjectOrder += 1;
                }
                else
                {
                    swapableInclude = include;
                }
            }
            // A new collection is assigned so the bound view shows the changed order.
            Includes = new ObservableCollection<ModuleExplorerIncludeViewModel>(Includes.OrderBy(i => i.ObjectOrder));
        }

        private bool CanMoveIncludeUp() => IsAnyIncludeSelected();

        /// <summary>
        /// Mirror of DoMoveIncludeUp: walks from the end, so each checked include swaps with the
        /// unchecked one after it.
        /// </summary>
        private void DoMoveIncludeDown()
        {
            ModuleExplorerIncludeViewModel swapableInclude = null;
            foreach (ModuleExplorerIncludeViewModel include in Includes.Reverse())
            {
                if (include.Checked && swapableInclude != null && !swapableInclude.Checked)
                {
                    include.ObjectOrder += 1;
                    swapableInclude.ObjectOrder -= 1;
                }
                else
                {
                    swapableInclude = include;
                }
            }
            Includes = new ObservableCollection<ModuleExplorerIncludeViewModel>(Includes.OrderBy(i => i.ObjectOrder));
        }

        private bool CanMoveIncludeDown() => IsAnyIncludeSelected();

        private bool IsAnyIncludeSelected() => Includes.Where(i => i.Checked).Any();

        /// <summary>
        /// Accepts either an include or its rule container as the target; any other parameter
        /// throws. The rule container is created on first use and shares the include's original
        /// object.
        /// </summary>
        private void DoAddRule(object param)
        {
            ModuleExplorerIncludeViewModel owner;
            if (param is ModuleExplorerIncludeViewModel)
            {
                owner = param as ModuleExplorerIncludeViewModel;
            }
            else if (param is ModuleExplorerRuleContainerViewModel)
            {
                owner = ((ModuleExplorerRuleContainerViewModel)param).OwnerInclude;
            }
            else
            {
                throw new ApplicationException($"Can't add rule to ViewModel {param.GetType().Name}");
            }
            if (owner.Rules == null)
            {
                owner.Rules = AutoPropertyProxy.Allocate<ModuleExplorerRuleContainerViewModel>(this, owner);
                owner.Rules.OriginalObject = owner.OriginalObject;
            }

            ModuleExplorerRuleViewModel newRule = AutoPropertyProxy.Allocate<ModuleExplorerRuleViewModel>(this, owner, owner.Rules);
            NewSitecoreModuleExplorerElement window = new NewSitecoreModuleExplorerElement
            {
                DataContext = AutoPropertyProxy.Allocate<NewSitecoreModuleExplorerElementViewModel>(o => o.ElementViewModel = newRule),
                Title = "New Module Include Rule"
            };

            if (_vsixService.ShowDialog(window, false) == 1)
            {
                newRule.OriginalObject = new JObject();
                // The new order is one more than the larger of 1 and the highest existing order.
                // With no rules that gives 2; with orders 1 and 3 it gives 4.
                newRule.ObjectOrder = owner.Rules.Rules.Select(r => r.ObjectOrder).Union(new int[] { 1 }).Max() + 1;
                newRule.UnMapSICConfigObject();
                owner.Rules.Rules.Add(newRule);
                owner.Rules.SelectedRule = newRule;
                // The rule container's editor opens only when the rule was added from the include
                // node itself.
                if(!(param is ModuleExplorerRuleContainerViewModel))
                {
                    owner.Rules.OpenEditor.Execute(this);
                }
            }
        }

        private bool CanAddRule(object param) => param is ModuleExplorerIncludeViewModel;

        private bool CanRemoveInclude(object param) => param is ModuleExplorerIncludeViewModel;

        /// <summary>
        /// Removing an include writes the module at once rather than just marking it dirty.
        /// </summary>
        private void DoRemoveInclude(object param)
        {
            if (param is ModuleExplorerIncludeViewModel)
            {
                Includes.Remove(param as ModuleExplorerIncludeViewModel);
                UnMapSICConfigObject();
            }
        }

        /// <summary>
        /// The push and scope defaults are set before the dialog so that it shows them. On OK the
        /// include gets an empty JObject, is serialized, added and opened. On cancel it is dropped.
        /// </summary>
        private void DoAddInclude()
        {            
            ModuleExplorerIncludeViewModel newInclude = AutoPropertyProxy.Allocate<ModuleExplorerIncludeViewModel>(this);
            newInclude.AllowedPushOperations = AllowedPushOperations.createUpdateAndDelete;
            newInclude.Scope = TreeScope.itemAndDescendants;
            NewSitecoreModuleExplorerElement window = new NewSitecoreModuleExplorerElement
            {
                DataContext = AutoPropertyProxy.Allocate<NewSitecoreModuleExplorerElementViewModel>(o => o.ElementViewModel = newInclude),
                Title = "New Module Include"
            };
            if (_vsixService.ShowDialog(window, false) == 1)
            {
                newInclude.OwnerModule = this;
                newInclude.OriginalObject = new JObject();
                newInclude.UnMapSICConfigObject();
                Includes.Add(newInclude);
                newInclude.OpenEditor.Execute(this);
            }
        }

        /// <summary>
        /// Asks for the domain and pattern of a new role or user predicate; on OK it joins the module and its editor
        /// opens, as a new include does.
        /// </summary>
        private void AddPredicate<T>(ObservableCollection<T> predicates, T predicate, string title)
            where T : Sitecore.JalvaZa.VSIX_Shared.SitecoreModuleExplorer.ViewModels.Predicates.BasePredicateModuleExplorerViewModel
        {
            NewSitecoreModuleExplorerElement window = new NewSitecoreModuleExplorerElement
            {
                DataContext = AutoPropertyProxy.Allocate<NewSitecoreModuleExplorerElementViewModel>(o => o.ElementViewModel = predicate),
                Title = title
            };
            if (_vsixService.ShowDialog(window, false) == 1)
            {
                predicate.OriginalObject = new JObject();
                predicate.UnMapSICConfigObject();
                predicates.Add(predicate);
                predicate.OpenEditor.Execute(this);
            }
        }

        /// <summary>
        /// Nothing is written when the predicate is null or not in the collection. A successful
        /// removal writes the module at once.
        /// </summary>
        private void RemovePredicate<T>(ObservableCollection<T> predicates, T predicate) where T : class
        {
            if (predicate != null && predicates.Remove(predicate))
            {
                UnMapSICConfigObject();
            }
        }

        /// <summary>
        /// A blank namespace is ignored. An existing entry is only rechecked, and a new entry
        /// follows the same unknown-flag rule as names read from the file. Either way the module is
        /// just marked dirty, and nothing is written until UnMapSICConfigObject.
        /// </summary>
        private void DoAddReference()
        {
            NewReferenceViewModel viewModel = AutoPropertyProxy.Allocate<NewReferenceViewModel>();
            NewSitecoreModuleExplorerElement window = new NewSitecoreModuleExplorerElement
            {
                DataContext = AutoPropertyProxy.Allocate<NewSitecoreModuleExplorerElementViewModel>(o => o.ElementViewModel = viewModel),
                Title = "New Reference"
            };

            if (_vsixService.ShowDialog(window, false) == 1)
            {
                if(!string.IsNullOrEmpty(viewModel.NewReferenceNamespace))
                {
                    ModuleReferenceCheckListItem existingItem = References.FirstOrDefault(r => r.ModuleName == viewModel.NewReferenceNamespace);
                    if (existingItem != null)
                    {
                        existingItem.Checked = true;
                        this.IsDirty = true;
                        return;
                    }
                    ModuleReferenceCheckListItem newItem = AutoPropertyProxy.Allocate<ModuleReferenceCheckListItem>(o =>
                    {
                        o.ModuleName = viewModel.NewReferenceNamespace;
                        o.Checked = true;
                        o.UnknownModuleName = true;
                    });
                    if (newItem.ModuleName.Contains("{") || newItem.ModuleName.Contains("*"))
                    {
                        newItem.UnknownModuleName = false;
                    }
                    this.References.Add(newItem);
                    this.IsDirty = true;
                }
            }
        }

        public static ModuleExplorerModuleViewModel Create()
        {
            // The one-element array holds a single null argument, matching the constructor that
            // takes only an owner.
            return AutoPropertyProxy.Allocate<ModuleExplorerModuleViewModel>(new object[1]);
        }
    }
}
