/*
 * Base view model for one role operation in a sync list. The constructor copies the role name and
 * a sorted list of role memberships. A selection change recomputes the three-state selection of
 * the owning section.
 */
namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
  using System.Collections.ObjectModel;
  using System.Linq;
  using SYMENIA.VSIX.Models;
  using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
  using SYMENIA.WPFLibrary;
  using SYMENIA.WPFLibrary.Support;

  public abstract class RoleSyncOperationBase : AutoBindingObject, ISyncRoleOperationViewModel, ISyncListViewModel
  {
    [NotificationProperty]
    public abstract bool? IsSelected { get; set; }

    [NotificationProperty]
    public abstract bool Completed { get; set; }

    [NotificationProperty]
    public abstract ObservableCollection<string> MemberOfRoles { get; set; }

    [NotificationProperty]
    public abstract string RoleName { get; set; }

    public RoleSyncSectionViewModel OperationSection { get; set; }

    public RoleSyncOperation RoleOperation { get; set; }

    public RoleSyncOperationBase(RoleSyncOperation operation)
    {
      // The collection is created before PopulateProperties, which adds to it.
      this.MemberOfRoles = new ObservableCollection<string>();
      this.RoleOperation = operation;
      this.PopulateProperties();
    }

    private void PopulateProperties()
    {
      // A null operation leaves RoleName unset and MemberOfRoles empty.
      if (this.RoleOperation == null)
      {
        return;
      }

      this.RoleName = this.RoleOperation.RoleData.RoleName;

      // The memberships are added in sorted order, so ["b", "a"] shows as a, b.
      this.RoleOperation.RoleData.MemberOfRoles.OrderBy(r => r).ToList().ForEach(r => this.MemberOfRoles.Add(r));
    }

    public RelayCommand IsSelectedChanged => new RelayCommand(this.DoIsSelectedChanged);

    private void DoIsSelectedChanged()
    {
      // OperationSection has to be set before the selection changes.
      if (this.OperationSection.IsSelected != this.IsSelected)
      {
        // If every operation shares this selection, the section takes it; otherwise it becomes
        // null. For example, if this operation is false and another is true, the section becomes
        // null.
        this.OperationSection.IsSelected = !this.OperationSection.Operations.Where(c => c.IsSelected != this.IsSelected).Any() ? this.IsSelected : null;
      }
    }
  }
}
