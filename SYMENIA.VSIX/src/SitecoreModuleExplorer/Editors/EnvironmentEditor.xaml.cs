/*
 * Code-behind for a WPF user control; its constructor only loads the content defined in the
 * matching XAML markup.
 */
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using System.Windows.Controls;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors
{
    /// <summary>
    /// Interaction logic for EnvironmentEditor.xaml
    /// </summary>
    public partial class EnvironmentEditor : UserControl
    {
        public EnvironmentEditor()
        {
            this.InitializeComponent();
        }
    }
}
