/*
 * Passes the user operation to UserSyncOperationBase, which fills it in, and adds no members of
 * its own.
 */
namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels.Users
{
  using Sitecore.DevEx.Serialization.Models.Roles;
  using SYMENIA.VSIX.Models.Users;

  public abstract class UserSyncAddViewModel : UserSyncOperationBase
  {
    public UserSyncAddViewModel(UserSyncOperation operation) : base(operation)
    {

    }
  }
}
