/*
 * Sends only the sitecore.json file in the configured Sitecore configuration root to the root
 * designer view. Any other path, a missing path, or a missing ISVSService is rejected.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using SYMENIA.VSIX.Contracts;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors;

[Guid("3D9F6790-E167-497F-A378-4FD6EF672222")]
public class SitecoreRootEditorFactory : EditorSupport.EditorFactoryBase<SitecoreRootEditorPane>, IVsEditorFactoryChooser
{
    public int ChooseEditorFactory(string pszMkDocument, IVsHierarchy pHier, uint itemid,
        IntPtr punkDocDataExisting, ref Guid rguidLogicalView,
        out Guid pguidEditorTypeActual, out Guid pguidLogicalViewActual)
    {
        pguidEditorTypeActual = Guid.Empty;
        pguidLogicalViewActual = VSConstants.LOGVIEWID_Any;
        var sicService = SVSVSIXPackage.Container?.GetService<ISVSService>();
        if (sicService == null ||
            string.IsNullOrEmpty(pszMkDocument))
        {
            return VSConstants.VS_E_UNSUPPORTEDFORMAT;
        }
        // Both paths are upper-cased and then normalized, so letter case and relative segments do
        // not matter: "c:\proj\.\Sitecore.json" matches a root of "C:\Proj".
        if (Path.GetFullPath(pszMkDocument.ToUpperInvariant()) == Path.GetFullPath(Path.Combine(sicService.SitecoreConfigurationRootPath, "sitecore.json").ToUpperInvariant()))
        {
            pguidEditorTypeActual = typeof(SitecoreRootEditorFactory).GUID;
            pguidLogicalViewActual = VSConstants.LOGVIEWID_Designer;
            return VSConstants.S_OK;
        }
        return VSConstants.VS_E_UNSUPPORTEDFORMAT;
    }
}
