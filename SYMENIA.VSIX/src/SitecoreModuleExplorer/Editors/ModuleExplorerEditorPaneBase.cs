/*
 * Base pane for the module explorer editors, holding the bound view model and deciding dirty state
 * from it.
 */
using System.Windows.Controls;
using SYMENIA.VSIX.EditorSupport;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors
{
	public abstract class ModuleExplorerEditorPaneBase<TFactory, TControl, TModel> :
		 EditorPaneBase<TFactory, TControl> where TModel : ModuleExplorerBaseViewModel
															  where TControl : UserControl, new()
															  where TFactory : IVsEditorFactory
	{
		protected TModel Model { get; set; }

		public override int IsDocDataDirty(out int pfDirty)
		{
			ThreadHelper.ThrowIfNotOnUIThread(nameof(IsDocDataDirty));

			if (Model != null)
			{
				// Packaged or read-only models never report dirty, so the shell does not prompt to
				// save them.
				pfDirty = Model.IsDirty && !Model.ModelReadOnly && !Model.FromPackage ? 1 : 0;
				return 0;
			}

			return base.IsDocDataDirty(out pfDirty);
		}
	}
}
