/*
 * View model for one role predicate of a module, holding the role files that match it and opening
 * its own editor pane. It takes the role folder from the container it was built with. It gets the
 * error-reporting service from the package container only when that container exists. The second
 * constructor fills its properties from a RolePredicateItem, and HandleMapException reports a
 * failed mapping with the role's domain and pattern.
 */
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.VisualStudio.Shell.Interop;
using Newtonsoft.Json.Linq;
using Sitecore.JalvaZa.VSIX_Shared.SitecoreModuleExplorer.ViewModels.Predicates;
using Sitecore.DevEx.Serialization.Models.Roles;
using SYMENIA.VSIX.Contracts;
using SYMENIA.WPFLibrary.Support;

using Microsoft.Extensions.DependencyInjection;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;

public abstract class ModuleExplorerRolePredicateViewModel : BasePredicateModuleExplorerViewModel
{
    private readonly IVSIXService _vsixService;
    private readonly ModuleExplorerRoleContainerViewModel _container;

    [NotificationProperty]
    public abstract ObservableCollection<ModuleExplorerRoleViewModel> Files { get; set; }

    /// <summary>
    /// Read through the container on each access, so it follows any change to the container's
    /// module paths.
    /// </summary>
    public string RoleFolderPath => _container.RoleFolderPath;

    /// <summary>
    /// The name has the form "{Domain}-{cleaned pattern}.sicrole" under the module's physical path,
    /// so each domain and pattern pair gets its own document.
    /// </summary>
    public override string DocumentName =>
        Path.Combine(OwnerModule.PhysicalPath, $"{Domain}-{CleanPattern(Pattern)}.sicrole");

    public ModuleExplorerRolePredicateViewModel(ModuleExplorerModuleViewModel ownerModule,
        ModuleExplorerRoleContainerViewModel container) : base(ownerModule)
    {
        // The null-conditional leaves _vsixService null when no package container exists, and
        // mapping errors are then not reported.
        _vsixService = SVSVSIXPackage.Container?.GetService<IVSIXService>();
        // The matching files are read from disk, not edited, so filling them marks nothing dirty.
        PropertiesToIgnoreForDirty.Add(nameof(Files));
        Files = [];
        _container = container;
    }

    public ModuleExplorerRolePredicateViewModel(ModuleExplorerModuleViewModel owner, RolePredicateItem packageRole,
        ModuleExplorerRoleContainerViewModel container) : this(owner, container)
    {
        // Fails fast on a null item before any mapping runs.
        Microsoft.Assumes.NotNull(packageRole);
        MapSitecoreObjectToViewModel(packageRole);
    }

    protected override IVsWindowFrame CreateEditorFrame()
    {
        // The pane is created for DocumentName, tying the editor frame to this predicate's
        // document.
        return EditorSupport.EditorFactoryBase<Editors.RoleEditorPane>.CreateFrame(DocumentName,
            "D26EEA11-55BA-46F7-9C6B-FF1295EEFE24");
    }

    protected override void HandleMapException(JObject mappableObject, System.Exception ex)
    {
        _vsixService?.HandleError(ex,
            $@"Error mapping role {mappableObject["domain"]}/{mappableObject["pattern"]} in {OwnerModule.ModuleNamespace}.");
    }

    public static ModuleExplorerRolePredicateViewModel Create()
    {
        // Both the owner module and the container are passed as null.
        return AutoPropertyProxy.Allocate<ModuleExplorerRolePredicateViewModel>(null, null);
    }
}
