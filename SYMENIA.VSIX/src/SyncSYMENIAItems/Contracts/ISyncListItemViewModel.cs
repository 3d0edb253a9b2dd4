/*
 * Contract for sync list rows that belong to a settable section and have a three-state selection.
 */
using SYMENIA.VSIX.SyncSYMENIAItems.ViewModels;

namespace SYMENIA.VSIX.SyncSYMENIAItems.Contracts
{
    public interface ISyncListItemViewModel
    {
        SyncSectionViewModel CommandSection { get; set; }
        /// <summary>
        /// Nullable, so a row can be checked, unchecked, or in an indeterminate state.
        /// </summary>
        bool? IsSelected { get; set; }
    }
}
