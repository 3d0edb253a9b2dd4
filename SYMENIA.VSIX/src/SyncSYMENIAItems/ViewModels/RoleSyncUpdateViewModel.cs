/*
 * Adds to the base role operation a sorted list of the updated role memberships. The base
 * constructor runs first and fills the original memberships through its own private
 * PopulateProperties. This class's private PopulateProperties is a separate method and fills only
 * UpdatedMemberOfRoles.
 */
namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
  using System.Collections.ObjectModel;
  using System.Linq;
  using Sitecore.DevEx.Serialization.Models.Roles;
  using SYMENIA.VSIX.Models;
  using SYMENIA.WPFLibrary.Support;

  public abstract class RoleSyncUpdateViewModel : RoleSyncOperationBase
  {
    [NotificationProperty]
    public abstract ObservableCollection<string> UpdatedMemberOfRoles { get; set; }

    public RoleSyncUpdateViewModel(RoleSyncOperation operation) : base(operation)
    {
      // This runs after the base constructor, so the collection exists before it is filled just
      // below.
      this.UpdatedMemberOfRoles = new ObservableCollection<string>();
      this.PopulateProperties();
    }

    private void PopulateProperties()
    {
      // A null operation leaves UpdatedMemberOfRoles empty.
      if (this.RoleOperation == null)
      {
        return;
      }

      this.RoleOperation.UpdatedRoleData.MemberOfRoles.OrderBy(r => r).ToList().ForEach(r => this.UpdatedMemberOfRoles.Add(r));
    }
  }
}
