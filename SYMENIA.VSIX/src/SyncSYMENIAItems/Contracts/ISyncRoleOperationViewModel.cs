using SYMENIA.VSIX.SyncSYMENIAItems.ViewModels;

namespace SYMENIA.VSIX.SyncSYMENIAItems.Contracts
{
    /// <summary>
    /// A role operation row in the sync list, tied to its section.
    /// </summary>
    public interface ISyncRoleOperationViewModel : ISyncListViewModel
    {
        RoleSyncSectionViewModel OperationSection { get; set; }

        /// <summary>
        /// Describes the state of the operation - If true, the operation will not be undone.
        /// </summary>
        bool Completed { get; set; }
    }
}
