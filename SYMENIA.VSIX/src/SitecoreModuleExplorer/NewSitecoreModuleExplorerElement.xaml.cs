/*
 * WPF window code-behind whose constructor only loads the layout defined in the paired XAML
 * markup.
 */
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using System.Windows;
using System.Windows.Controls;
using Task = System.Threading.Tasks.Task;

namespace SYMENIA.VSIX.SitecoreModuleExplorer
{
    /// <summary>
    /// Interaction logic for NewSitecoreModuleExplorerElement.xaml
    /// </summary>
    public partial class NewSitecoreModuleExplorerElement : Window
    {
        #region Constructor

        public NewSitecoreModuleExplorerElement()
        {
            // InitializeComponent builds the window from its XAML, so named elements are null
            // until this call runs.
            InitializeComponent();
        }
        #endregion
    }
}
