/*
 * Editor pane for the root configuration. Load binds the cached root view model to the control.
 * Saving unmaps the view model into its configuration object and writes the root configuration
 * through ISVSService. It rebuilds the view model cache when glob paths or plugins changed, and
 * then the base pane finishes the save. Reload only clears the dirty flag and refreshes the root
 * file in the structure file cache.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SYMENIA.VSIX.Configuration.Models;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.PermissiveParser.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using System;
using System.Threading.Tasks;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors;

public class SitecoreRootEditorPane : ModuleExplorerEditorPaneBase<SitecoreRootEditorFactory, SitecoreRootEditor, ModuleExplorerRootViewModel>
{
    private bool _readOnly;
    /// <summary>
    /// Resolved once per pane; it stays null when the package container is unavailable.
    /// </summary>
    private IVSIXSVSStructureFileCache _fileCache;

    public SitecoreRootEditorPane()
    {
        _fileCache = SVSVSIXPackage.Container?.GetService<IVSIXSVSStructureFileCache>();
    }
    public override Int32 Load(String pszFilename, UInt32 grfMode, Int32 fReadOnly)
    {
        _readOnly = fReadOnly == 1;

        try
        {
            ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {

                try
                {
                    // Switches to the main thread first, so reading the root model and setting
                    // DataContext both happen there; the model comes from the cache, not from
                    // pszFilename.
                    await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                    var sicCache = SVSVSIXPackage.Container?.GetService<ISVSConfigViewModelCache>();
                    this.Model = sicCache.GetRootViewModel();
                    this.Control.DataContext = Model;

                }
                catch (Exception ex)
                {
                    this.Logger.LogError(ex, $"Error initializing Sitecore Root Editor: {ex.Message}");
                }
            });
        }
        catch (Exception ex)
        {
            this.Logger.LogError(ex, $"Error initializing Sitecore Root Editor: {ex.Message}");
        }
        return VSConstants.S_OK;
    }

    public override Int32 Close()
    {
        // Close reverts the root model, when one is loaded, discarding unsaved edits.
        ThreadHelper.ThrowIfNotOnUIThread(nameof(Close));
        ((ISVSConfigMapper<SYMENIAConfiguration>)Model)?.RevertModel();
        return base.Close();
    }

    /// <summary>
    /// Always reports the document as reloadable.
    /// </summary>
    public override Int32 IsDocDataReloadable(out Int32 pfReloadable)
    {
        pfReloadable = 1;
        return VSConstants.S_OK;
    }

    public override Int32 ReloadDocData(UInt32 grfFlags)
    {
        Model.IsDirty = false;
        _fileCache.RefreshFile(Model.PhysicalPath);
        return VSConstants.S_OK;
    }

    public override Int32 SaveDocData(VSSAVEFLAGS dwSave, out String pbstrMkDocumentNew, out Int32 pfSaveCanceled)
    {
        ThreadHelper.ThrowIfNotOnUIThread(nameof(SaveDocData));
        ((ISVSConfigMapper<SYMENIAConfiguration>)Model).UnMapSICConfigObject();
        var currentConfiguration = ((ISVSConfigMapper<SYMENIAConfiguration>)Model).OriginalObject;
        var sicService = SVSVSIXPackage.Container?.GetService<ISVSService>();
        // Blocks until the root configuration is written, so the dirty flag is cleared only after
        // the write completes.
        ThreadHelper.JoinableTaskFactory.Run(async () =>
        {
            await sicService.WriteRootConfigurationAsync(currentConfiguration.RootConfiguration).ConfigureAwait(true);
        });

        Model.IsDirty = false;
        // Only changes to glob paths or plugins rebuild the view model cache; other edits keep the
        // cached models.
        if (Model.GlobPathsChanged || Model.PluginsChanged)
        {
            SVSVSIXPackage.Container?.GetService<ISVSConfigViewModelCache>().RefreshCache();
        }
        // The base pane supplies the out values and the final return code.
        return base.SaveDocData(dwSave, out pbstrMkDocumentNew, out pfSaveCanceled);
    }

}
