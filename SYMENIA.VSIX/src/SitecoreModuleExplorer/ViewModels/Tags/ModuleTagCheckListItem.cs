/*
 * One bindable row of a tag check list, holding the tag name and whether it is selected.
 */
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels.Tags;

public abstract class ModuleTagCheckListItem : AutoBindingObject
{
    [NotificationProperty]
    public abstract bool Checked { get; set; }

    [NotificationProperty]
    public abstract string TagName { get; set; }
}
