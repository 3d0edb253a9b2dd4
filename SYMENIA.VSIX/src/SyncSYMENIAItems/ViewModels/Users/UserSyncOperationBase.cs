/*
 * Base view model for one user operation in a sync list. The constructor copies the user name from
 * the operation's user data. A selection change recomputes the three-state selection of the owning
 * section.
 */
namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels.Users
{
  using System.Linq;
  using Sitecore.DevEx.Serialization.Models.Users;
  using SYMENIA.VSIX.Models.Users;
  using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
  using SYMENIA.VSIX.SyncSYMENIAItems.Contracts.Users;
  using SYMENIA.WPFLibrary;
  using SYMENIA.WPFLibrary.Support;

  public abstract class UserSyncOperationBase : AutoBindingObject, ISyncUserOperationViewModel, ISyncListViewModel
  {
    [NotificationProperty]
    public abstract bool? IsSelected { get; set; }

    [NotificationProperty]
    public abstract bool Completed { get; set; }

    [NotificationProperty]
    public abstract string UserName { get; set; }

    public UserSyncSectionViewModel OperationSection { get; set; }

    public UserSyncOperation UserOperation { get; set; }

    public UserSyncOperationBase(UserSyncOperation operation)
    {
      this.UserOperation = operation;
      this.PopulateProperties();
    }

    private void PopulateProperties()
    {
      // A null operation leaves UserName unset.
      if (this.UserOperation == null)
        return;

      this.UserName = this.UserOperation.UserData.UserName;
    }

    public RelayCommand IsSelectedChanged => new RelayCommand(this.DoIsSelectedChanged);

    private void DoIsSelectedChanged()
    {
      // OperationSection has to be set before the selection changes.
      if (this.OperationSection.IsSelected != this.IsSelected)
      {
        // If every operation shares this selection, the section takes it; otherwise it becomes
        // null. For example, one selected operation and one unselected operation set the section
        // to null.
        this.OperationSection.IsSelected = !this.OperationSection.Operations.Where(c => c.IsSelected != this.IsSelected).Any() ? this.IsSelected : null;
      }
    }
  }
}
