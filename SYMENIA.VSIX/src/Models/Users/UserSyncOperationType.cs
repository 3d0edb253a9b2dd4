/*
 * Names the three user sync operations: add, delete and update.
 */
namespace SYMENIA.VSIX.Models.Users
{
    public enum UserSyncOperationType
    {
        Add,
        Delete,
        Update
    }
}
