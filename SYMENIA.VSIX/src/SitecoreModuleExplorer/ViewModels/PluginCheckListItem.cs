/*
 * One bindable row of the plugin dialog, holding whether the plugin is selected, its name, and
 * whether its stored version is older.
 */
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;

public abstract class PluginCheckListItem : AutoBindingObject
{
    [NotificationProperty]
    public abstract bool Checked { get; set; }

    [NotificationProperty]
    public abstract string PluginName { get; set; }

    [NotificationProperty]
    public abstract bool OldVersion { get; set; }
}
