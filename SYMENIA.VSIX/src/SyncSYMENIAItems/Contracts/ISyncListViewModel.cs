namespace SYMENIA.VSIX.SyncSYMENIAItems.Contracts
{
    /// <summary>
    /// Interface for synchronization item view models.
    /// </summary>
    public interface ISyncListViewModel
    {
        /// <summary>
        /// Determines if the checkbox near an item is checked or not.
        /// </summary>
        bool? IsSelected { get; set; }
    }
}
