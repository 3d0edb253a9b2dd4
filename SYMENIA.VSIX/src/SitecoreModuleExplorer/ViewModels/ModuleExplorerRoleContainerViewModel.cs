/*
 * Holds the role predicate view models of one module and derives the folder where that module's
 * role files are serialized.
 */
using System.Collections.ObjectModel;
using System.IO;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;

public abstract class ModuleExplorerRoleContainerViewModel : ModuleExplorerBaseViewModel
{
    [NotificationProperty]
    public abstract ObservableCollection<ModuleExplorerRolePredicateViewModel> Roles { get; set; }

    public ModuleExplorerModuleViewModel Owner { get; }

    public ModuleExplorerRoleContainerViewModel(ModuleExplorerModuleViewModel owner)
    {
        Owner = owner;
        Roles = [];
    }

    /// <summary>
    /// Joins the module file's directory, the root configuration's default relative serialization
    /// path and "_roles", e.g. C:\proj\Foo, items and _roles give C:\proj\Foo\items\_roles.
    /// </summary>
    public string RoleFolderPath => Path.Combine(
        Path.GetDirectoryName(Owner.OriginalObject.ParsedFilePath),
        Owner.Owner.OriginalObject.RootConfiguration
            .Serialization.DefaultModuleRelativeSerializationPath,
        "_roles");
}
