using SYMENIA.VSIX.SyncSYMENIAItems.ViewModels.Users;

namespace SYMENIA.VSIX.SyncSYMENIAItems.Contracts.Users
{
    /// <summary>
    /// A user operation row in the sync list, tied to its section.
    /// </summary>
    public interface ISyncUserOperationViewModel : ISyncListViewModel
    {
        UserSyncSectionViewModel OperationSection { get; set; }

        /// <summary>
        /// Describes the state of the operation - if true, the operation will not be undone.
        /// </summary>
        bool Completed { get; set; }
    }
}
