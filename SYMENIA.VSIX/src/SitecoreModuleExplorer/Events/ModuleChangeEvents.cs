/*
 * Delegate signature for module add and remove notifications.
 */
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Events
{
    public delegate void ModuleChangeEventHandler(object sender, ModuleChangeEventArgs args);
}
