/*
 * Edits one environment from the shared configuration. Load looks up the cached view model by the
 * document's base name and binds it to the control. SaveDocData writes the edits back into the
 * root configuration and saves it, and Close reverts the model first.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using System.IO;
using Sitecore.DevEx.Configuration.Models;
using SYMENIA.VSIX.Configuration.Models;
using SYMENIA.VSIX.Contracts;
using Microsoft.Extensions.DependencyInjection;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors
{
	public class EnvironmentEditorPane : ModuleExplorerEditorPaneBase<EnvironmentEditorFactory, EnvironmentEditor, ModuleExplorerEnvironmentViewModel>
	{
		public override int Load(string pszFilename, uint grfMode, int fReadOnly)
		{
			try
			{
				// RunAsync is not awaited, so Load returns S_OK before the model is bound; a
				// failure inside is only logged.
				ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
				{
					try
					{
						await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
						//Get file name without extension from pszFilename and that will be the environment name
						string environmentName = Path.GetFileNameWithoutExtension(pszFilename);
						var viewModelProvider = SVSVSIXPackage.Container.GetService<ISVSConfigViewModelCache>();
						// The lookup key is the base name, so a document path ending in dev.env
						// looks up the environment dev.
						Model = viewModelProvider.GetEnvironmentByName(environmentName);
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
			// A null Model cast stays null, so the revert is skipped when Load never set a model.
			ThreadHelper.ThrowIfNotOnUIThread(nameof(Close));
			//Reset the Model
			((ISVSConfigMapper<EnvironmentConfiguration>)Model)?.RevertModel();
			return base.Close();
		}

		public override int SaveDocData(VSSAVEFLAGS dwSave, out string pbstrMkDocumentNew, out int pfSaveCanceled)
		{
			ThreadHelper.ThrowIfNotOnUIThread(nameof(SaveDocData));
			// Read before unmapping so a rename can be detected by comparing against
			// EnvironmentName afterwards.
			string oldName = Model.OriginalObject.Name;
			((ISVSConfigMapper<EnvironmentConfiguration>)Model).UnMapSICConfigObject();
			SYMENIAConfiguration currentConfiguration = Model.Owner.OriginalObject;
			//Check if it is a name change, then remove the old environment and create the new one
			if (oldName != Model.EnvironmentName)
			{
				Caption = Model.EnvironmentName;
				// Environments are keyed by name, so renaming dev to qa removes key dev and
				// re-adds OriginalObject under qa.
				currentConfiguration.RootConfiguration.Environments.Remove(oldName);
				currentConfiguration.RootConfiguration.Environments.Add(Model.EnvironmentName, Model.OriginalObject);
			}

			var sicService = SVSVSIXPackage.Container.GetService<ISVSService>();
			// Run blocks the UI thread until the root configuration is written, and only then is
			// the model marked clean.
			ThreadHelper.JoinableTaskFactory.Run(async () => await sicService.WriteRootConfigurationAsync(currentConfiguration.RootConfiguration).ConfigureAwait(true));
			Model.IsDirty = false;
			pbstrMkDocumentNew = Model.EnvironmentName;
			pfSaveCanceled = 0;
			return VSConstants.S_OK;
		}
	}
}
