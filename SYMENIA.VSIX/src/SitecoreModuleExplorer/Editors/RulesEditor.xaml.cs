/*
 * Code-behind for the rules editor control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors;

public partial class RulesEditor : UserControl
{
    public RulesEditor()
    {
        this.InitializeComponent();
    }
}
