/*
 * Code-behind for the root editor control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors;

public partial class SitecoreRootEditor : UserControl
{
    public SitecoreRootEditor()
    {
        this.InitializeComponent();
    }
}
