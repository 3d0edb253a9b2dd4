/*
 * View model for one rule inside an include's rule container. It loads path, alias, scope and
 * allowed push operations from a JSON rule object or from a read-only package rule, writes edits
 * back into the same JSON object, and reports dirtiness to its container. It is matched to JSON
 * objects by the path it last loaded or wrote back.
 */
using System;
using System.Windows;
using Microsoft;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using SYMENIA.VSIX.Behaviors.Contracts;
using SYMENIA.VSIX.Configuration.Models;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.JSON;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    public abstract class ModuleExplorerRuleViewModel : ModuleExplorerBaseViewModel, ISVSConfigMapper<JObject>, ICloseWindowEventSource, INewElementClient, IOrderedObject
    {
        [NotificationProperty]
        public abstract string PathString { get; set; }

        [NotificationProperty]
        public abstract string Alias { get; set; }

        [NotificationProperty]
        public abstract TreeRuleScope? Scope { get; set; }

        [NotificationProperty]
        public abstract AllowedPushOperations? AllowedPushOperations { get; set; }

        private SYMENIA.VSIX.Contracts.IVSIXService _vsixService;

        private string _originalObjectKey;

        public ModuleExplorerIncludeViewModel OwnerInclude { get; set; }
        public ModuleExplorerModuleViewModel OwnerModule { get; set; }
        public int ObjectOrder { get; set; }
        public ModuleExplorerRuleContainerViewModel Container { get; set; }

        public ModuleExplorerRuleViewModel(ModuleExplorerModuleViewModel ownerModule, ModuleExplorerIncludeViewModel ownerInclude, ModuleExplorerRuleContainerViewModel container)
        {
            OwnerInclude = ownerInclude;
            OwnerModule = ownerModule;
            Container = container;
            _vsixService = SVSVSIXPackage.Container?.GetService<SYMENIA.VSIX.Contracts.IVSIXService>();
            PropertyChanged += ModuleExplorerRuleViewModel_PropertyChanged;
        }

        public ModuleExplorerRuleViewModel(ModuleExplorerModuleViewModel ownerModule, ModuleExplorerIncludeViewModel ownerInclude, ModuleExplorerRuleContainerViewModel container, FilesystemTreeSpecRule packageRule) : this(ownerModule, ownerInclude, container)
        {
            Assumes.NotNull(packageRule);

            MapSICObjectToViewModel(packageRule);
        }

        private void ModuleExplorerRuleViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The base handler runs first and sets IsDirty for edits; this handler passes a true
            // flag up to the container. Clearing the rule's flag is not passed up.
            if ((e.PropertyName == nameof(IsDirty)) && (IsDirty))
            {
                Container.IsDirty = true;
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

        public void CloseFrame() { }

        public bool IsObjectFor(JObject mappableObject)
        {
            Assumes.NotNull(mappableObject);

            // Rules are keyed by their path, as recorded at the last load or write-back.
            var path = (string)mappableObject["path"];

            return path == _originalObjectKey;
        }

        public void MapSICConfigObject(JObject ruleObject)
        {
            // A null object is ignored here and every field is left unchanged. Unlike the include
            // mapper, this mapper does no UI-thread check.
            if (ruleObject == null) return;

            OriginalObject = ruleObject;

            try
            {
                // Each property set here marks the rule dirty and, through the handler above,
                // marks its container dirty as well.
                MapFromJObject.Process(ruleObject, config => config
                    .MapString("path", val => PathString = val)
                    .MapString("alias", val => Alias = val)
                    .MapNullableEnum("scope", (TreeRuleScope? val) => Scope = val)
                    .MapNullableEnum("allowedPushOperations", (AllowedPushOperations? val) => AllowedPushOperations = val));
            }
            catch (System.Exception e)
            {
                // On failure the error is reported and InvalidJSONFormat is set; the key update
                // and the dirty reset below still run.
                _vsixService?.HandleError(e, $"Error mapping rule {ruleObject["path"]} in {OwnerModule.ModuleNamespace}.");
                InvalidJSONFormat = true;
            }

            _originalObjectKey = PathString;

            // Only this rule's flag is cleared; the container keeps the dirty flag that was set
            // during mapping.
            IsDirty = false;
        }

        private void MapSICObjectToViewModel(FilesystemTreeSpecRule packageRule)
        {
            ModelReadOnly = true;

            PathString = packageRule.Path.ToPathString();
            Alias = packageRule.Alias;
            // Package enums are converted by name. An unparsable or empty name leaves the default
            // value, so Scope and AllowedPushOperations are never null here.
            Enum.TryParse<TreeRuleScope>(packageRule.Scope.ToString(), out var scope);
            Scope = scope;
            Enum.TryParse<AllowedPushOperations>(packageRule.AllowedPushOperations.ToString(), out var allowed);
            AllowedPushOperations = allowed;
        }

        public void RevertModel()
        {
            // When OriginalObject is null, the reload is skipped and only the dirty flag is
            // cleared.
            MapSICConfigObject(OriginalObject);

            IsDirty = false;
        }

        public void UnMapSICConfigObject()
        {
            if (OriginalObject == null) return;

            // Updates the stored JSON object in place; each nullable enum is written as its name,
            // or as null.
            MapToJObject.Process(OriginalObject, config => config
                .Map("path", PathString)
                .Map("alias", Alias)
                .Map("allowedPushOperations", AllowedPushOperations?.ToString())
                .Map("scope", Scope?.ToString()));

            _originalObjectKey = PathString;
        }

        public static ModuleExplorerRuleViewModel Create()
        {
            // The three null arguments select the module, include and container constructor, so
            // all three owners start as null.
            return AutoPropertyProxy.Allocate<ModuleExplorerRuleViewModel>(new object[] { null, null, null });
        }
    }
}
