/*
 * Passes the user operation to UserSyncOperationBase, which fills in the user name, and adds no
 * members of its own.
 */
namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels.Users
{
  using Sitecore.DevEx.Serialization.Models.Users;
  using SYMENIA.VSIX.Models.Users;

  public abstract class UserSyncDeleteViewModel : UserSyncOperationBase
  {
    public UserSyncDeleteViewModel(UserSyncOperation operation) : base(operation)
    {

    }
  }
}
