/*
 * View model for one user predicate, a domain and pattern pair, inside a module's user container.
 * It links the predicate to its own editor document. The document path is built from the module's
 * physical path, the domain, the cleaned pattern and the ".sicuser" extension, and UserEditorPane
 * uses that exact path to find this view model again. An instance can be filled from a serialized
 * UserPredicateItem. Because the class is abstract, Create obtains instances through
 * AutoPropertyProxy.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;

using Microsoft;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell.Interop;

using Newtonsoft.Json.Linq;

using Sitecore.DevEx.Serialization.Models.Roles;
using Sitecore.DevEx.Serialization.Models.Users;

using SYMENIA.VSIX.EditorSupport;
using SYMENIA.VSIX.SitecoreModuleExplorer.Editors.Users;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels.Users
{
    public abstract class ModuleExplorerUserPredicateViewModel : Sitecore.JalvaZa.VSIX_Shared.SitecoreModuleExplorer.ViewModels.Predicates.BasePredicateModuleExplorerViewModel
    {
        private readonly SYMENIA.VSIX.Contracts.IVSIXService _vsixService;

        private readonly ModuleExplorerUserContainerViewModel _container;

        public string UserFolderPath
        {
            get
            {
                return _container.UserFolderPath;
            }
        }

        public override string DocumentName
        {
            get
            {
                // For module path C:\mod, domain sitecore and a cleaned pattern p, the result is
                // C:\mod\sitecore-p.sicuser.
                return Path.Combine(OwnerModule.PhysicalPath, $"{Domain}-{CleanPattern(Pattern)}{UserEditorFactory.DOCUMENT_NAME_EXTENSION}");
            }
        }

        [NotificationProperty]
        public abstract ObservableCollection<ModuleExplorerUserViewModel> Files { get; set; }

        public ModuleExplorerUserPredicateViewModel(ModuleExplorerModuleViewModel ownerModule, ModuleExplorerUserContainerViewModel container)
            : base(ownerModule)
        {
            // If the package container is null, _vsixService stays null, and HandleMapException
            // then reports nothing.
            _vsixService = SVSVSIXPackage.Container?.GetService<SYMENIA.VSIX.Contracts.IVSIXService>();

            // The matching files are read from disk, not edited, so filling them marks nothing dirty.
            PropertiesToIgnoreForDirty.Add(nameof(Files));
            Files = new ObservableCollection<ModuleExplorerUserViewModel>();
            // UserFolderPath reads through this container, so it needs a non-null container.
            _container = container;
        }

        public ModuleExplorerUserPredicateViewModel(ModuleExplorerModuleViewModel owner, UserPredicateItem packageUser, ModuleExplorerUserContainerViewModel container)
            : this(owner, container)
        {
            Assumes.NotNull(packageUser);

            // Mapping runs only after the chained constructor has set the owner, the container and
            // the Files collection.
            MapSitecoreObjectToViewModel(packageUser);
        }

        protected override IVsWindowFrame CreateEditorFrame()
        {
            // The GUID string matches the one on UserEditorFactory, so the frame opens in the user
            // editor.
            return EditorFactoryBase<UserEditorPane>.CreateFrame(DocumentName, "6ECD497D-2319-45E0-97AC-FF05D2B46EE0");
        }
        protected override void HandleMapException(JObject mappableObject, Exception ex)
        {
            // Domain and pattern come from the raw JSON rather than from this view model's
            // properties, which a failed mapping may not have filled.
            _vsixService?.HandleError(
                ex,
                $"Error mapping user {mappableObject["domain"]}/{mappableObject["pattern"]} in {OwnerModule.ModuleNamespace}.");
        }

        public static ModuleExplorerUserPredicateViewModel Create()
        {
            // Both constructor arguments are null here, so DocumentName and UserFolderPath, which
            // dereference them, cannot be used on such an instance.
            return AutoPropertyProxy.Allocate<ModuleExplorerUserPredicateViewModel>(default(ModuleExplorerModuleViewModel), default(ModuleExplorerUserContainerViewModel));
        }
    }
}
