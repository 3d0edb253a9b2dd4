using System.Windows.Controls;

namespace SYMENIA.VSIX.SyncSYMENIAItems
{
    /// <summary>
    /// The view of SyncSICItemsViewModel.
    /// </summary>
    public partial class SyncSICItemsWindowControl : UserControl
    {
        public SyncSICItemsWindowControl()
        {
            InitializeComponent();
        }
    }
}
