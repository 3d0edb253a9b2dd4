/*
 * Sync list entry that wraps an executable item command and tracks whether it has completed.
 */
namespace SYMENIA.VSIX.SyncSYMENIAItems.Contracts
{
    public interface IExecutableItemCommand: ISyncListItemViewModel
    {
        Sitecore.DevEx.Serialization.Client.Execution.Commands.IItemCommand ItemCommand { get; }
        bool Completed { get; set; }
    }
}
