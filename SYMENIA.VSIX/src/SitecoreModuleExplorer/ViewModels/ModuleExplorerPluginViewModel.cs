using EnvDTE;
using EnvDTE80;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.Contracts;
using Support = SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
	public abstract class ModuleExplorerPluginViewModel : ModuleExplorerBaseViewModel
	{
		/// <summary>
		/// Gets or sets the name of the plugin
		/// </summary>
		[Support.NotificationProperty()]
		public abstract string PluginName { get; set; }

		public ModuleExplorerRootViewModel Owner { get; set; }

		/// <summary>
		/// Creates the node of a plugin
		/// </summary>
		/// <param name="owner">Root the plugin belongs to</param>
		public ModuleExplorerPluginViewModel(ModuleExplorerRootViewModel owner)
		{
			Owner = owner;
		}

		/// <summary>
		/// Opens the file of the owner in an editor
		/// </summary>
		protected override void DoOpenEditor(object param)
		{
			// Opening a plugin opens the file of its owning root, as plugins have no file of their
			// own.
			IVSIXService vsixService = SVSVSIXPackage.Container.GetService<IVSIXService>();
			SVSVSIXPackage.Container.GetService<ISVSService>();

			// DTE calls need the UI thread, so this throws early when called from elsewhere.
			ThreadHelper.ThrowIfNotOnUIThread("DoOpenEditor");

			DTE2 dte = vsixService.GetDTE2();
			dte.ItemOperations.OpenFile(this.Owner.PhysicalPath);
		}
	}
}
