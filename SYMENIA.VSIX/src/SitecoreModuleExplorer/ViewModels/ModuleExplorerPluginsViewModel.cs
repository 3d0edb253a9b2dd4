using EnvDTE;
using EnvDTE80;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.Contracts;
using Support = SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
	public abstract class ModuleExplorerPluginsViewModel : ModuleExplorerBaseViewModel
	{

		[Support.NotificationProperty()]
		public abstract System.Collections.ObjectModel.ObservableCollection<ModuleExplorerPluginViewModel> Plugins { get; set; }

		public ModuleExplorerRootViewModel Owner { get; set; }

		/// <summary>
		/// Creates the node listing the plugins of a root
		/// </summary>
		/// <param name="owner">Root the plugins belong to</param>
		public ModuleExplorerPluginsViewModel(ModuleExplorerRootViewModel owner)
		{
			// The collection is created here so Plugins is never null before plugins are added.
			this.Plugins = new System.Collections.ObjectModel.ObservableCollection<ModuleExplorerPluginViewModel>();
			Owner = owner;
		}

		/// <summary>
		/// Opens the file of the owner in an editor
		/// </summary>
		protected override void DoOpenEditor(object param)
		{
			// The editor opens the root's file, not a file of this node.
			IVSIXService vsixService = SVSVSIXPackage.Container.GetService<IVSIXService>();
			SVSVSIXPackage.Container.GetService<ISVSService>();

			// DTE calls need the UI thread, so this throws early when called from elsewhere.
			ThreadHelper.ThrowIfNotOnUIThread("DoOpenEditor");

			DTE2 dte = vsixService.GetDTE2();
			dte.ItemOperations.OpenFile(this.Owner.PhysicalPath);
		}
	}
}
