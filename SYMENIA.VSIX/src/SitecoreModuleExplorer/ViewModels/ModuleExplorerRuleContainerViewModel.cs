/*
 * Edits the list of rules attached to one include of a module. The list is either bound to a JSON
 * include object, whose "rules" array it reads and writes, or built read-only from package rules.
 * MapSICConfigObject fills Rules from the JSON and selects the first rule. The add, remove and
 * move commands change Rules and the selection, and UnMapSICConfigObject writes Rules back into
 * the same JSON object. Each rule's ObjectOrder decides its place both in the editor and in the
 * written array.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Newtonsoft.Json.Linq;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.EditorSupport;
using SYMENIA.VSIX.JSON;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Editors;
using SYMENIA.WPFLibrary.Support;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Action = System.Action;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    public abstract class ModuleExplorerRuleContainerViewModel : ModuleExplorerModuleEditorViewModelBase, ISVSConfigMapper<JObject>, IElementContainer
    {
        /// <summary>
        /// Resolved from the package's service container when one exists, so it can be null; it is
        /// only used through a null check when reporting mapping errors.
        /// </summary>
        private IVSIXService _vsixService;

        public ModuleExplorerIncludeViewModel OwnerInclude;
        #region Overridables

        [NotificationProperty]
        public abstract ObservableCollection<ModuleExplorerRuleViewModel> Rules { get; set; }
        [NotificationProperty]
        public abstract ModuleExplorerRuleViewModel SelectedRule { get; set; }
        #endregion

        public ModuleExplorerRuleContainerViewModel(ModuleExplorerModuleViewModel ownerModule,
            ModuleExplorerIncludeViewModel ownerInclude) : base(ownerModule)
        {
            OwnerInclude = ownerInclude;
            _vsixService = SVSVSIXPackage.Container?.GetService<IVSIXService>();
            Rules = new ObservableCollection<ModuleExplorerRuleViewModel>();
        }

        /// <summary>
        /// Builds a read-only container from package rules; no JSON object is bound, so
        /// UnMapSICConfigObject returns without writing anything.
        /// </summary>
        public ModuleExplorerRuleContainerViewModel(ModuleExplorerModuleViewModel ownerModule,
            ModuleExplorerIncludeViewModel ownerInclude, IList<FilesystemTreeSpecRule> packageRules) : this(ownerModule,
            ownerInclude)
        {
            Assumes.NotNull(packageRules);
            MapSICObjectToViewModel(packageRules);
            FromPackage = true;
        }

        protected override string FrameCaption => "Rules for " + OwnerInclude.Name;
        /// <summary>
        /// Combines the module's PhysicalPath with the include name: a PhysicalPath of C:\Mods and
        /// an include named Items give C:\Mods\Items.svsrules.
        /// </summary>
        public override string DocumentName => Path.Combine(OwnerModule.PhysicalPath, OwnerInclude.Name + ".svsrules");

        protected override IVsWindowFrame CreateEditorFrame()
        {
            return
                EditorFactoryBase<RulesEditorPane>.CreateFrame(DocumentName, "10BA7A63-0806-4C8B-A875-404ECBB4884B");
        }

        #region Commands
        public RelayCommand AddRule => new RelayCommand(DoAddRule);
        public RelayCommand RemoveRule => new RelayCommand(DoRemoveRule, CanRemoveRule);
        public RelayCommand MoveUp => new RelayCommand(DoMoveUp, CanMoveUp);
        public RelayCommand MoveDown => new RelayCommand(DoMoveDown, CanMoveDown);

        /// <summary>
        /// Swaps ObjectOrder between the selected rule and the one before it, then rebuilds Rules
        /// sorted by ObjectOrder. With orders 0, 1, 2 and the last rule selected, it becomes 1 and
        /// its neighbour 2, so they trade places; the swap relies on neighbouring orders being one
        /// apart.
        /// </summary>
        private void DoMoveUp()
        {
            ModuleExplorerRuleViewModel previousRule = null;
            foreach (var rule in Rules)
            {
                if (rule == SelectedRule && previousRule != null)
                {
                    rule.ObjectOrder--;
                    previousRule.ObjectOrder++;
                }
                else previousRule = rule;
            }

            Rules = new ObservableCollection<ModuleExplorerRuleViewModel>(Rules.OrderBy(r => r.ObjectOrder));
        }

        private bool CanMoveUp()
        {
            // IsAnyRuleSelected is false on an empty list, so First is only reached when Rules has
            // items.
            return IsAnyRuleSelected() && SelectedRule != Rules.First();
        }

        /// <summary>
        /// Works like DoMoveUp but walks the list backwards, so nextRule is the rule after the
        /// selected one and takes the lower order.
        /// </summary>
        private void DoMoveDown()
        {
            ModuleExplorerRuleViewModel nextRule = null;
            foreach (var rule in Rules.Reverse())
            {
                if (rule == SelectedRule && nextRule != null)
                {
                    rule.ObjectOrder++;
                    nextRule.ObjectOrder--;
                }
                else nextRule = rule;
            }

            Rules = new ObservableCollection<ModuleExplorerRuleViewModel>(Rules.OrderBy(i => i.ObjectOrder));
        }
        private bool CanMoveDown()
        {
            return IsAnyRuleSelected() && SelectedRule != Rules.Last();
        }

        private void DoAddRule()
        {
            // The module performs the add with this container as argument; if the selection is
            // then not one of the rules, the first rule is selected.
            OwnerModule.AddRule.Execute(this);
            if (!Rules.Where(r => r == SelectedRule).Any() && Rules.Any())
                SelectedRule = Rules.FirstOrDefault();
        }
        private void DoRemoveRule()
        {
            foreach (var selectedRule in Rules.Where(r => r == SelectedRule).ToList())
            {
                Rules.Remove(selectedRule);
            }
            // Writes the shortened list straight back into the bound JSON so the removal reaches
            // the rules array.
            UnMapSICConfigObject();

            // When the last rule is gone, a new rule that is not in the list is selected instead
            // of null, which leaves remove and move disabled.
            var selectedRuleCandidate = Rules.FirstOrDefault();
            if (selectedRuleCandidate == null)
                SelectedRule = AutoPropertyProxy.Allocate<ModuleExplorerRuleViewModel>(OwnerModule, OwnerInclude, this);
            else SelectedRule = selectedRuleCandidate;
            IsDirty = true;
        }
        private bool CanRemoveRule()
        {
            return IsAnyRuleSelected();
        }
        /// <summary>
        /// True only when SelectedRule is an element of Rules, not merely non-null.
        /// </summary>
        private bool IsAnyRuleSelected()
        {
            return Rules.Where(r => r == SelectedRule).Any();
        }


        #endregion
        /* ISVSConfigMapper<JObject> */

        public JObject OriginalObject { get; set; }

        /// <summary>
        /// The container maps the include object that owns the rules array, so only that object is its own.
        /// </summary>
        public bool IsObjectFor(JObject mappableObject) => ReferenceEquals(mappableObject, OriginalObject);
        /// <summary>
        /// Binds the include object and fills Rules from its "rules" array, creating each rule with
        /// this container as owner. OriginalObject is set before mapping, so writing back targets
        /// it even if mapping fails. A failure is reported and sets InvalidJSONFormat; either way
        /// the first rule, if any, is selected and the model starts clean.
        /// </summary>
        public void MapSICConfigObject(JObject ruleArrayOwner)
        {
            Assumes.NotNull(ruleArrayOwner);
            ThreadHelper.ThrowIfNotOnUIThread("MapSICConfigObject");
            OriginalObject = ruleArrayOwner;
            try
            {
                MapFromJObject.Process(ruleArrayOwner, config =>
                {
                    config.Map<ObservableCollection<ModuleExplorerRuleViewModel>>(
                        "rules", Rules, () =>
                            AutoPropertyProxy.Allocate<ModuleExplorerRuleViewModel>(OwnerModule, OwnerInclude, this));
                });
            }
            catch (Exception ex)
            {
                _vsixService?.HandleError(ex,
                    $"Error mapping include {OwnerInclude.Name} in {OwnerModule.ModuleNamespace}.");
                InvalidJSONFormat = true;
            }

            SelectedRule = Rules.FirstOrDefault();
            IsDirty = false;
        }

        private void MapSICObjectToViewModel(IList<FilesystemTreeSpecRule> packageRules)
        {
            ModelReadOnly = true;
            foreach (FilesystemTreeSpecRule packageRule in packageRules)
            {
                Rules.Add(AutoPropertyProxy.Allocate<ModuleExplorerRuleViewModel>(OwnerModule, OwnerInclude, this, packageRule));
            }
        }

        public void RevertModel()
        {
            ThreadHelper.ThrowIfNotOnUIThread("RevertModel");
            MapSICConfigObject(OriginalObject);
            IsDirty = false;
        }
        /// <summary>
        /// Writes Rules, sorted by ObjectOrder, into the "rules" key of the bound object; without a
        /// bound object, as for package-built containers, nothing is written.
        /// </summary>
        public void UnMapSICConfigObject()
        {
            if (OriginalObject is null)
            {
                return;
            }

            MapToJObject.Process(OriginalObject, config =>
            {
                config.Map("rules", Rules.OrderBy(o => o.ObjectOrder));
            });
        }

        public static ModuleExplorerRuleContainerViewModel Create()
        {
            return AutoPropertyProxy.Allocate<ModuleExplorerRuleContainerViewModel>(new object[2]);
        }

    }

}
