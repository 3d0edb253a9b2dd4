using System.Windows;


namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
	/// <summary>
	/// Determines a folder whose items are in another place
	/// </summary>
	public abstract class ModuleExplorerItemFolderPlaceholderViewModel : ModuleExplorerItemViewModel
    {
		/// <summary>
		/// Creates a folder
		/// </summary>
		public ModuleExplorerItemFolderPlaceholderViewModel() : base(string.Empty)
		{
		}
	

	}
}
