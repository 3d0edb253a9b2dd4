/*
 * Adds runtime user details, profile field changes and role changes to the base user operation.
 * The base constructor runs first and sets UserName. This constructor then creates the
 * collections, which start empty, and calls the population methods. This class's private
 * PopulateProperties fills only UpdatedMemberOfRoles, with the updated role names in sorted order.
 */
namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels.Users
{
  using System.Collections.ObjectModel;
  using System.Linq;
  using Sitecore.DevEx.Serialization.Models.Users;
  using SYMENIA.VSIX.Models.Users;
  using SYMENIA.WPFLibrary.Support;

  public abstract partial class UserSyncUpdateViewModel : UserSyncOperationBase
  {
    [NotificationProperty]
    public abstract string RuntimeUserName { get; set; }

    [NotificationProperty]
    public abstract string RuntimeUserLocalName { get; set; }

    [NotificationProperty]
    public abstract string RuntimePath { get; set; }

    [NotificationProperty]
    public abstract ObservableCollection<UserFieldCommand> ProfileUpdates { get; set; }

    [NotificationProperty]
    public abstract ObservableCollection<string> AddedToRoles { get; set; }

    [NotificationProperty]
    public abstract ObservableCollection<string> RemovedFromRoles { get; set; }

    [NotificationProperty]
    public abstract ObservableCollection<string> UpdatedMemberOfRoles { get; set; }

    public UserSyncUpdateViewModel(UserSyncOperation operation) : base(operation)
    {
      // The collections are created after the base constructor and before the population calls,
      // which depend on them existing.
      UpdatedMemberOfRoles = new ObservableCollection<string>();
      AddedToRoles = new ObservableCollection<string>();
      RemovedFromRoles = new ObservableCollection<string>();
      ProfileUpdates = new ObservableCollection<UserFieldCommand>();
      UpdatedFieldCommands = new ObservableCollection<UserFieldCommand>();
      // This private PopulateProperties belongs to this class and is separate from the one in the
      // base class.
      PopulateProperties();
      PopulateFieldCommands();
    }

    private void PopulateProperties()
    {
      // A null operation leaves every collection empty.
      if (this.UserOperation == null)
      {
        return;
      }

      // The role names are added in sorted order, so ["b", "a"] shows as a, b.
      this.UserOperation.UpdatedUserData.RoleNames.OrderBy(r => r).ToList().ForEach(r => this.UpdatedMemberOfRoles.Add(r));
    }
  }
}
