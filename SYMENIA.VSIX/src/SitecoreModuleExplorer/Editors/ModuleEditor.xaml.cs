/*
 * Code-behind for the module editor control; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors;

public partial class ModuleEditor : UserControl
{
    public ModuleEditor()
    {
        InitializeComponent();
    }
}
