/*
 * Edits one include of a module. Load finds the owning module from the document's directory and
 * picks the include whose name matches the file's base name. It then binds that include to the
 * control, and the caption comes from the include's name. Close reverts unsaved edits unless the
 * model is read-only.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using System.IO;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using Microsoft.Extensions.DependencyInjection;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors
{
	public class IncludeEditorPane : ModuleExplorerModulePartObjectPaneBase<IncludeEditorFactory, IncludeEditor, ModuleExplorerIncludeViewModel>
	{
		protected override string PaneCaptionText => Model.Name;

		protected override string DocumentNameExtension => IncludeEditorFactory.DOCUMENT_NAME_EXTENSION;

		public override int Load(string pszFilename, uint grfMode, int fReadOnly)
		{
			try
			{
				ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
				{
					try
					{
						string includeName = Path.GetFileNameWithoutExtension(pszFilename);
						var modelProvider = SVSVSIXPackage.Container.GetService<ISVSConfigViewModelCache>();
						string moduleFilePath = Path.GetDirectoryName(pszFilename);
						// ConfigureAwait(false) lets the rest run off the UI thread, which is why
						// the code switches back before touching the control.
						OwnerModule = await modelProvider.GetModuleByFilenameAsync(moduleFilePath).ConfigureAwait(false);
						// FirstOrDefault leaves Model null when no include has this name.
						Model = OwnerModule.Includes.Where(i => i.Name == includeName).FirstOrDefault();
						await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
						Control.DataContext = Model;
					}
					catch (Exception ex)
					{
						Logger.LogError(ex, $"Error initializing Sitecore Environment Editor: {ex.Message}");
						return;
					}
				});
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, $"Error initializing Sitecore Environment Editor: {ex.Message}");
				return VSConstants.S_OK;
			}

			return VSConstants.S_OK;
		}

		public override int Close()
		{
			ThreadHelper.ThrowIfNotOnUIThread(nameof(Close));
			// A null Model counts as read-only here, so RevertModel runs only for an existing
			// editable model.
			if (!(Model?.ModelReadOnly ?? true))
			{
				//Reset the Model
				Model?.RevertModel();
			}
			return base.Close();
		}
	}
}
