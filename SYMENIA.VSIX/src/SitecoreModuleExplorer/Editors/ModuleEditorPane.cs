/*
 * Editor pane for a single module file. Load fetches the module view model from the config view
 * model cache in the background and binds it to the control on the main thread. Saving copies the
 * view model back into its configuration object and writes it through ISVSService. Closing reverts
 * unsaved edits on writable modules. Reload only clears the dirty flag and refreshes the file in
 * the structure file cache.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.PermissiveParser.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using System;
using System.Threading.Tasks;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors;

public class ModuleEditorPane : ModuleExplorerEditorPaneBase<ModuleEditorFactory, ModuleEditor, ModuleExplorerModuleViewModel>
{
    private IVSIXSVSStructureFileCache _fileCache;

    public ModuleEditorPane()
    {
        _fileCache = SVSVSIXPackage.Container?.GetService<IVSIXSVSStructureFileCache>();
    }
    /// <summary>
    /// Returns S_OK at once; Model and DataContext are set later, so Model is null until the
    /// background task finishes, and any failure there is only logged.
    /// </summary>
    public override Int32 Load(String pszFilename, UInt32 grfMode, Int32 fReadOnly)
    {
        try
        {
            ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {
                try
                {
                    this.Model = await SVSVSIXPackage.Container.GetService<ISVSConfigViewModelCache>()
                        .GetModuleByFilenameAsync(pszFilename).ConfigureAwait(false);
                    // DataContext belongs to a WPF control, so it is assigned only after switching
                    // back to the main thread.
                    await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                    this.Control.DataContext = Model;
                }
                catch (Exception ex)
                {
                    this.Logger.LogError(ex, $"Error initializing Sitecore Module Editor: {ex.Message}");
                }
            });
        }
        catch (Exception ex)
        {
            this.Logger.LogError(ex, $"Error initializing Sitecore Module Editor: {ex.Message}");
        }
        return VSConstants.S_OK;
    }
    protected override void OnClose()
    {
        ThreadHelper.ThrowIfNotOnUIThread(nameof(OnClose));
        // Read-only models are left untouched, and so is a pane whose model never loaded.
        if (Model?.ModelReadOnly == false)
            Model?.RevertModel();
        base.OnClose();
    }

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
        try
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(SaveDocData));

            // The namespace is captured before UnMapSICConfigObject runs, so the comparison below
            // sees the earlier value; the caption changes only when the namespace changed.
            var oldModuleNamespace = Model.OriginalObject.ModuleNamespace;
            Model.UnMapSICConfigObject();
            var moduleConfig = Model.OriginalObject;
            if (Model.ModuleNamespace != oldModuleNamespace)
                this.Caption = Model.ModuleNamespace;
            SVSVSIXPackage.Container?.GetService<ISVSService>()
                .WriteModuleConfiguration(moduleConfig);
            Model.IsDirty = false;
            // The configuration's parsed file path is reported as the document moniker after the
            // save.
            pbstrMkDocumentNew = moduleConfig.ParsedFilePath;
            pfSaveCanceled = 0;

            return VSConstants.S_OK;
        }
        catch (Exception ex)
        {
            // On failure the error is handed to the VSIX service, and the save is reported as
            // cancelled with E_FAIL.
            SVSVSIXPackage.Container?.GetService<IVSIXService>()?.HandleError(ex, ex.Message);
            pbstrMkDocumentNew = null;
            pfSaveCanceled = 1;
            return VSConstants.E_FAIL;
        }
    }

}
