/*
 * Holds the user predicate view models of one module and derives the folder where that module's
 * user files are serialized.
 */
using System.Collections.ObjectModel;
using System.IO;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels.Users;

public abstract class ModuleExplorerUserContainerViewModel : ModuleExplorerBaseViewModel
{
    [NotificationProperty]
    public abstract ObservableCollection<ModuleExplorerUserPredicateViewModel> Users { get; set; }

    public ModuleExplorerModuleViewModel Owner { get; }

    public ModuleExplorerUserContainerViewModel(ModuleExplorerModuleViewModel owner)
    {
        Owner = owner;
        Users = [];
    }

    /// <summary>
    /// Joins the module file's directory, the root configuration's default relative serialization
    /// path and "_users", e.g. C:\proj\Foo, items and _users give C:\proj\Foo\items\_users.
    /// </summary>
    public string UserFolderPath => Path.Combine(
        Path.GetDirectoryName(Owner.OriginalObject.ParsedFilePath),
        Owner.Owner.OriginalObject.RootConfiguration
            .Serialization.DefaultModuleRelativeSerializationPath,
        "_users");
}
