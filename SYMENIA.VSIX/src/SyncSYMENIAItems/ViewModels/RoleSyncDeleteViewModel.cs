/*
 * Passes the role operation to RoleSyncOperationBase, which fills it in, and adds no members of
 * its own.
 */
namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
  using Sitecore.DevEx.Serialization.Models.Roles;
  using SYMENIA.VSIX.Models;

  public abstract class RoleSyncDeleteViewModel : RoleSyncOperationBase
  {
    public RoleSyncDeleteViewModel(RoleSyncOperation operation) : base(operation)
    {

    }
  }
}
