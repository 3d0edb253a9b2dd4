/*
 * View model for one include entry of a module. It loads its fields either from a JSON object in
 * the module file (MapSICConfigObject) or from a read-only package definition.
 * UnMapSICConfigObject writes edits back into that same JSON object, and RevertModel reloads from
 * it. The rule container is kept as the first entry of ChildContainers, and closing this include's
 * frame also closes the container's frame. PhysicalPath is derived from the module's serialization
 * path and the include name each time data is loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Microsoft;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Newtonsoft.Json.Linq;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using SYMENIA.VSIX.Behaviors.Contracts;
using SYMENIA.VSIX.Configuration.Models;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.EditorSupport;
using SYMENIA.VSIX.JSON;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Editors;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    /// <summary>
    ///  View model for a Sitecore Include object
    /// </summary>
    public abstract class ModuleExplorerIncludeViewModel : ModuleExplorerModuleEditorViewModelBase, ISVSConfigMapper<JObject>, ICloseWindowEventSource, INewElementClient, IOrderedObject
    {
        [NotificationProperty]
        public abstract string Name { get; set; }

        [NotificationProperty]
        public abstract string PhysicalPath { get; set; }

        [NotificationProperty]
        public abstract int? MaxRelativePathLength { get; set; }

        [NotificationProperty]
        public abstract string Database { get; set; }

        [NotificationProperty]
        public abstract string Path { get; set; }

        [NotificationProperty]
        public abstract TreeScope? Scope { get; set; }

        [NotificationProperty]
        public abstract AllowedPushOperations? AllowedPushOperations { get; set; }

        [NotificationProperty]
        public abstract ModuleExplorerRuleContainerViewModel Rules { get; set; }

        [NotificationProperty]
        public abstract ObservableCollection<ModuleExplorerBaseViewModel> ChildContainers { get; set; }

        [NotificationProperty]
        public abstract bool Checked { get; set; }

        public int ObjectOrder { get; set; }

        private readonly IVSIXService _vsixService;

        private string _originalObjectKey;

        public ModuleExplorerIncludeViewModel(ModuleExplorerModuleViewModel owner) : base(owner)
        {
            _vsixService = SVSVSIXPackage.Container?.GetService<IVSIXService>();
            ChildContainers = new ObservableCollection<ModuleExplorerBaseViewModel>();

            PropertyChanged += ModuleExplorerIncludeViewModel_PropertyChanged;
        }

        /// <summary>
        /// The package mapping sets ModelReadOnly, and FromPackage is set once mapping has
        /// finished.
        /// </summary>
        public ModuleExplorerIncludeViewModel(ModuleExplorerModuleViewModel owner, FilesystemTreeSpec packageInclude) : this(owner)
        {
            Assumes.NotNull(packageInclude);

            MapSICObjectToViewModel(packageInclude);

            FromPackage = true;
        }

        protected override string FrameCaption => Name;

        /// <summary>
        /// The module's PhysicalPath joined with the name plus .sicinclude; for example, Name
        /// "items" gives &lt;module path&gt;\items.sicinclude.
        /// </summary>
        public override string DocumentName => System.IO.Path.Combine(OwnerModule.PhysicalPath, Name + ".sicinclude");

        protected override IVsWindowFrame CreateEditorFrame()
        {
            return EditorFactoryBase<IncludeEditorPane>.CreateFrame(DocumentName, "70BA49AC-6AA5-494B-B69E-E22FBD32C950");
        }

        private void ModuleExplorerIncludeViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Keeps the rule container in slot 0 of ChildContainers. Any previous container is
            // removed (a no-op when there is none), and the new one is inserted only when Rules is
            // not null.
            if (e.PropertyName == nameof(Rules))
            {
                ChildContainers.Remove(ChildContainers.OfType<ModuleExplorerRuleContainerViewModel>().FirstOrDefault());
                if (Rules != null)
                {
                    ChildContainers.Insert(0, Rules);
                }
            }
        }

        public event CloseWindowEventSourceEventHandler CloseWindow;

        internal void RaiseCloseWindow()
        {
            var handler = CloseWindow;

            handler?.Invoke(this, new CloseWindowEventSourceEventArgs() { DialogResult = true });
        }

        public RelayCommand Accept => new RelayCommand(DoAccept);

        private void DoAccept()
        {
            RaiseCloseWindow();
        }

        public JObject OriginalObject { get; set; }

        public override void CloseFrame()
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(CloseFrame));
            var rules = ChildContainers.OfType<ModuleExplorerRuleContainerViewModel>().FirstOrDefault();
            rules?.CloseFrame();
            base.CloseFrame();
        }

        public bool IsObjectFor(JObject mappableObject)
        {
            Assumes.NotNull(mappableObject);

            // Matches on the name recorded at the last load or write-back, so the object is still
            // found after Name is edited but before the edit is written back.
            var name = (string)mappableObject["name"];

            return name == _originalObjectKey;
        }

        public void MapSICConfigObject(JObject includeObject)
        {
            Assumes.NotNull(includeObject);

            ThreadHelper.ThrowIfNotOnUIThread(nameof(MapSICConfigObject));

            // Kept so that RevertModel can reload it and UnMapSICConfigObject can write edits into
            // it.
            OriginalObject = includeObject;

            try
            {
                // The rules entry receives the current Rules, a factory that allocates a rule
                // container owned by this module and include, and a callback that closes the
                // existing container's frame and clears Rules.
                MapFromJObject.Process(includeObject, config => config
                    .MapString("name", val => Name = val)
                    .MapString("path", val => Path = val)
                    .MapNullableInt("maxRelativePathLength", val => MaxRelativePathLength = val)
                    .MapString("database", val => Database = val)
                    .MapNullableEnum("scope", (TreeScope? val) => Scope = val)
                    .MapNullableEnum("allowedPushOperations", (AllowedPushOperations? val) => AllowedPushOperations = val).MapContainer("rules", Rules, () => Rules = AutoPropertyProxy.Allocate<ModuleExplorerRuleContainerViewModel>(OwnerModule, this), () =>
                    {
                        if (Rules != null)
                        {
                            Rules.CloseFrame();
                            Rules = null;
                        }
                    }));
            }
            catch (Exception e)
            {
                // A mapping failure is reported and flagged in InvalidJSONFormat, and loading
                // continues with the fields as they stand.
                _vsixService?.HandleError(e, $"Error mapping include {includeObject["name"]} in {OwnerModule.ModuleNamespace}.");
                InvalidJSONFormat = true;
            }
            // The property sets made during mapping marked the object dirty.
            IsDirty = false;

            UpdatePhysicalPath();

            // The loaded name becomes the key that IsObjectFor matches against.
            _originalObjectKey = Name;
            // UpdatePhysicalPath may have set PhysicalPath, which marked the object dirty again,
            // so the flag is cleared once more.
            IsDirty = false;
        }

        private void MapSICObjectToViewModel(FilesystemTreeSpec packageInclude)
        {
            ModelReadOnly = true;

            Name = packageInclude.Name;
            Path = packageInclude.Path.ToPathString();
            MaxRelativePathLength = packageInclude.MaxRelativePathLength;
            Database = packageInclude.Database;
            // Package enums are converted by name. A name that does not parse leaves the default
            // value, so Scope and AllowedPushOperations are never null for package includes.
            Enum.TryParse<TreeScope>(packageInclude.Scope.ToString(), out var scope);
            Scope = scope;
            Enum.TryParse<AllowedPushOperations>(packageInclude.AllowedPushOperations.ToString(), out var allowed);
            AllowedPushOperations = allowed;
            // Rules are always built from the package rules, and the Rules handler swaps the new
            // container into ChildContainers.
            Rules = AutoPropertyProxy.Allocate<ModuleExplorerRuleContainerViewModel>(OwnerModule, this, packageInclude.Rules);

            UpdatePhysicalPath();
        }

        private void UpdatePhysicalPath()
        {
            // A blank module serialization path falls back to the owner's relative serialization
            // path.
            var serializationPath = string.IsNullOrWhiteSpace(OwnerModule.SerializationPath) ? OwnerModule.Owner.RelativeSerializationPath : OwnerModule.SerializationPath;

            string path = null;

            if (serializationPath.StartsWith("~", StringComparison.Ordinal))
            {
                // Drops the first two characters and substitutes the module namespace. For
                // example, ~/$(module)/items with namespace Feature.Nav becomes Feature.Nav/items,
                // which is then combined with the directory of the module owner's PhysicalPath.
                serializationPath = serializationPath.Substring(2);
                serializationPath = serializationPath.Replace("$(module)", OwnerModule.ModuleNamespace);
                if (Name != null)
                {
                    path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(OwnerModule.Owner.PhysicalPath), serializationPath, Name);
                }
            }
            else if (Name != null)
            {
                // Paths without the leading ~ are combined with the directory of the module's own
                // PhysicalPath.
                path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(OwnerModule.PhysicalPath), serializationPath, Name);
            }

            // With no Name, PhysicalPath keeps its previous value. Otherwise the Uri round trip
            // normalizes the combined path, collapsing .. segments and using local separators.
            if (path != null)
            {
                PhysicalPath = new Uri(path).LocalPath;
            }
        }

        public void RevertModel()
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(RevertModel));
            // Reloads the stored JSON object and discards edits. OriginalObject must be set,
            // because MapSICConfigObject asserts that it is not null.
            MapSICConfigObject(OriginalObject);

            IsDirty = false;
        }

        public void UnMapSICConfigObject()
        {
            if (OriginalObject == null) return;
            // Writes the current values into the stored JSON object itself; each nullable enum is
            // written as its name, or as null.
            MapToJObject.Process(OriginalObject, config => config
                .Map("allowedPushOperations", AllowedPushOperations?.ToString())
                .Map("database", Database)
                .Map("maxRelativePathLength", MaxRelativePathLength)
                .Map("name", Name)
                .Map("path", Path)
                .Map("scope", Scope?.ToString())
                .Map(Rules));

            // The written name becomes the new match key for IsObjectFor.
            _originalObjectKey = Name;
        }

        public static ModuleExplorerIncludeViewModel Create()
        {
            // The single null argument selects the owner constructor, so OwnerModule starts as
            // null.
            return AutoPropertyProxy.Allocate<ModuleExplorerIncludeViewModel>(new object[] { null });
        }
    }
}
