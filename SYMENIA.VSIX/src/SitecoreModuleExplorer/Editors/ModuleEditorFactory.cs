/*
 * Decides whether a document opens in the module designer view. Without an ISVSService or a
 * document path, the format is rejected. When the root model is read-only, a path ending in
 * .module.json is accepted by its name alone. Otherwise the module view model is loaded for the
 * path, and the document is accepted only if a module is found and its JSON is valid.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;


namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors;

[Guid("895D37EE-4651-4dad-9E47-C502D2C8140A")]
public class ModuleEditorFactory : EditorSupport.EditorFactoryBase<ModuleEditorPane>, IVsEditorFactoryChooser
{
    public int ChooseEditorFactory(string pszMkDocument, IVsHierarchy pHier, uint itemid,
            IntPtr punkDocDataExisting, ref Guid rguidLogicalView,
            out Guid pguidEditorTypeActual, out Guid pguidLogicalViewActual)
    {
        // These defaults report no editor, and every rejecting return leaves them in place.
        pguidEditorTypeActual = Guid.Empty;
        pguidLogicalViewActual = VSConstants.LOGVIEWID_Any;
        if (SVSVSIXPackage.Container?.GetService<ISVSService>() == null ||
            string.IsNullOrEmpty(pszMkDocument))
        {
            return VSConstants.VS_E_UNSUPPORTEDFORMAT;
        }
        var sicCache = SVSVSIXPackage.Container?.GetService<ISVSConfigViewModelCache>();
        var rootModel = sicCache.GetRootViewModel();
        // For example, with a read-only root "Home.MODULE.JSON" is accepted because the suffix
        // test ignores case, while "Home.json" is rejected.
        if (rootModel?.ModelReadOnly == true)
        {
            if (pszMkDocument.EndsWith(".module.json", StringComparison.OrdinalIgnoreCase))
            {
                pguidEditorTypeActual = typeof(ModuleEditorFactory).GUID;
                pguidLogicalViewActual = VSConstants.LOGVIEWID_Designer;
                return VSConstants.S_OK;
            }
            return VSConstants.VS_E_UNSUPPORTEDFORMAT;
        }

        ModuleExplorerModuleViewModel moduleViewModel = null;
        // Runs the async lookup to completion synchronously, because ChooseEditorFactory must
        // return its answer directly.
        ThreadHelper.JoinableTaskFactory.Run(async () =>
        {
            moduleViewModel = await sicCache.GetModuleByFilenameAsync(pszMkDocument).ConfigureAwait(false); ;
        });
        // A module flagged as having invalid JSON is rejected, just like a path with no module.
        if (moduleViewModel != null && moduleViewModel.InvalidJSONFormat == false)
        {
            pguidEditorTypeActual = typeof(ModuleEditorFactory).GUID;
            pguidLogicalViewActual = VSConstants.LOGVIEWID_Designer;
            return VSConstants.S_OK;
        }
        return VSConstants.VS_E_UNSUPPORTEDFORMAT;
    }
}
