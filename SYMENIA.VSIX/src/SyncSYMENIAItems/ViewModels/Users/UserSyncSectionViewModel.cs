/*
 * Groups user operations under one physical path, with a three-state selection. The constructor
 * starts an empty Operations list, and a change to the section's selection is pushed down to the
 * operations.
 */
namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels.Users
{
  using System.Collections.Generic;
  using System.Linq;
  using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
  using SYMENIA.VSIX.SyncSYMENIAItems.Contracts.Users;
  using SYMENIA.WPFLibrary;
  using SYMENIA.WPFLibrary.Support;

  public abstract class UserSyncSectionViewModel : AutoBindingObject, ISyncListViewModel
  {
    [NotificationProperty]
    public abstract string PhysicalPath { get; set; }

    [NotificationProperty]
    public abstract bool? IsSelected { get; set; }

    public List<ISyncUserOperationViewModel> Operations { get; private set; }

    [NotificationProperty]
    public abstract string ModuleNamespace { get; set; }

    public UserSyncSectionViewModel()
    {
      this.Operations = new List<ISyncUserOperationViewModel>();
    }

    public RelayCommand IsSelectedChanged => new RelayCommand(this.DoIsSelectedChanged);

    private void DoIsSelectedChanged()
    {
      // Completed operations are skipped, and a null section state is copied to the rest.
      foreach (var command in this.Operations.Where(c => !c.Completed))
      {
        command.IsSelected = this.IsSelected;
      }
    }
  }
}
