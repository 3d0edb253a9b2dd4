/*
 * Names the three role sync operations: add, delete and update.
 */
namespace SYMENIA.VSIX.Models
{
    public enum RoleSyncOperationType
    {
        Add,
        Delete,
        Update
    }
}
