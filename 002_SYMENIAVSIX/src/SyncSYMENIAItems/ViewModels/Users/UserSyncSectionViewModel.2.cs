using System.Collections.Generic;
using System.Linq;
using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
using SYMENIA.VSIX.SyncSYMENIAItems.Contracts.Users;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels.Users;

/// <summary>
/// Section of user sync operations in one module; its tri-state IsSelected is pushed down to the
/// operations that have not completed.
/// </summary>
public abstract class UserSyncSectionViewModel : AutoBindingObject, ISyncListViewModel
{
    [NotificationProperty]
    public abstract string PhysicalPath { get; set; }

    [NotificationProperty]
    public abstract bool? IsSelected { get; set; }

    [NotificationProperty]
    public abstract string ModuleNamespace { get; set; }

    public List<ISyncUserOperationViewModel> Operations { get; private set; }

    public UserSyncSectionViewModel()
    {
        Operations = [];
    }

    public RelayCommand IsSelectedChanged => new(DoIsSelectedChanged);

    private void DoIsSelectedChanged()
    {
        // Completed operations are skipped so a bulk select or deselect never changes their
        // selection.
        foreach (var command in Operations.Where(c => !c.Completed))
        {
            command.IsSelected = IsSelected;
        }
    }
}
