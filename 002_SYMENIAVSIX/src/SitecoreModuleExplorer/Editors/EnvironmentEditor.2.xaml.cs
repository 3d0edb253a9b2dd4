using System.Windows.Controls;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors
{
    /// <summary>
    /// Interaction logic for EnvironmentEditor.xaml
    /// </summary>
    public partial class EnvironmentEditor : UserControl
    {
        /// <summary>
        /// The parameterless constructor is required by the new() constraint on TControl.
        /// </summary>
        public EnvironmentEditor()
        {
            InitializeComponent();
        }
    }
}
