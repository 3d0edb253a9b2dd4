/*
 * Code-behind that only builds the XAML-defined control the include editor pane shows.
 */
using System.Windows.Controls;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors
{
	/// <summary>
	/// Interaction logic for IncludeEditor.xaml
	/// </summary>
	public partial class IncludeEditor : UserControl
	{
		public IncludeEditor()
		{
			InitializeComponent();
		}
	}
}
