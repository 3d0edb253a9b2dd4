namespace SYMENIA.VSIX.SyncSYMENIAItems.Contracts
{
    /// <summary>
    /// Marks the view model of one item command (field, version or template change) in the sync list.
    /// </summary>
    public interface IItemCommandViewModel
    {
    }
}
