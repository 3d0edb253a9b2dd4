/*
 * Abstract bindable model that pairs a field GUID with a text description, and both properties
 * raise change notifications.
 */
using System;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;

public abstract class ModuleExplorerFieldFilterViewModel : AutoBindingObject
{
    [NotificationProperty]
    public abstract Guid FieldId { get; set; }

    [NotificationProperty]
    public abstract string Description { get; set; }

    public ModuleExplorerFieldFilterViewModel()
    {
    }
}
