/*
 * Opens documents in a custom editor pane for Visual Studio. The shell calls CreateEditorInstance,
 * which builds a new text buffer and a TEditorPane over it. When the document already has doc
 * data, it declines instead and may reopen the file through DTE. CreateFrame is the in-code entry
 * point: it asks the shell to open a file with this factory's GUID and the designer view, which
 * MapLogicalView accepts, then hands the resulting frame to the pane. SetSite must run before
 * CreateEditorInstance, because the service provider it stores is used to reach the local registry
 * and the OLE service provider.
 */
using Microsoft;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.Logging;
using System;
using ServiceProvider = Microsoft.VisualStudio.Shell.ServiceProvider;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace SYMENIA.VSIX.EditorSupport
{
    /// <summary>
    /// Base Editor factory for SIC editors. Handles common tasks and allows for specialization
    /// of each editor.
    /// </summary>
    public class EditorFactoryBase<TEditorPane> : IVsEditorFactory, IDisposable
        where TEditorPane : WindowPane, IEditorPaneViewSupport, IVsPersistDocData, IPersistFileFormat, new()
    {
        /// <summary>
        /// Set by SetSite; used in CreateEditorInstance to create the text buffer and to site it.
        /// </summary>
        private ServiceProvider _serviceProvider;

        /// <summary>
        /// True until the first call that receives existing doc data; later calls with existing doc
        /// data decline without reopening the file. It is per factory instance.
        /// </summary>
        bool _openFirstFrame = true;

        /// <summary>
        /// Creates the frame.
        /// </summary>
        /// <param name="documentName">Name of the document.</param>
        /// <param name="factoryIdString">Editor Factory ID.</param>
        /// <returns></returns>
        internal static IVsWindowFrame CreateFrame(string documentName, string factoryIdString)
        {
            // Returns the opened frame. It returns null after showing a message box when the shell
            // service is missing or no frame is created, and returns null after closing the frame
            // when its view is not an ISICEditorPane. Must be called on the UI thread.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(CreateFrame));

            // nameof drops the type argument, so every specialization logs under the same category
            // name.
            var logger = SVSVSIXPackage.Container.GetRequiredService<ILoggerFactory>().CreateLogger(nameof(EditorFactoryBase<TEditorPane>));

            var shellOpen = ((System.IServiceProvider)SVSVSIXPackage.Instance).GetService<IVsUIShellOpenDocument>();

            if (shellOpen == null)
            {
                VsShellUtilities.ShowMessageBox((System.IServiceProvider)SVSVSIXPackage.Instance, "Failed to created editor. Please see output window for more details.", Resources.ProductName, OLEMSGICON.OLEMSGICON_CRITICAL, OLEMSGBUTTON.OLEMSGBUTTON_OK, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                logger.LogError("Failed to get IVsUIShellOpenDocument");
                return null;
            }

            // factoryIdString must be a GUID string, or Guid.Parse throws FormatException. The
            // designer logical view is requested, which MapLogicalView maps to the null physical
            // view.
            Guid ourGuid = Guid.Parse(factoryIdString);
            var interfaceId = VSConstants.LOGVIEWID_Designer;

            // Success is judged by whether a frame came back; the returned HRESULT is only written
            // to the log on failure.
            var error = shellOpen.OpenDocumentViaProjectWithSpecific(
                documentName,
                (uint)__VSSPECIFICEDITORFLAGS.VSSPECIFICEDITOR_DoOpen,
                ref ourGuid,
                null,
                ref interfaceId,
                out var ppServiceProvider,
                out var pHierarchy,
                out var punkItenId,
                out var windowFrame);

            if (windowFrame == null)
            {
                VsShellUtilities.ShowMessageBox((System.IServiceProvider)SVSVSIXPackage.Instance, "Failed to create editor. Please see output window for more details.", Resources.ProductName, OLEMSGICON.OLEMSGICON_CRITICAL, OLEMSGBUTTON.OLEMSGBUTTON_OK, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                logger.LogError("Failed to create VS Frame: " + error.ToString());
                return null;
            }

            // The doc view is the pane CreateEditorInstance built when this factory handled the
            // open; setting Frame gives the pane a reference to its own window frame.
            windowFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out var documentView);
            if (documentView is ISICEditorPane editorView)
            {
                editorView.Frame = windowFrame;
            }
            else
            {
                // this window has nothing we can use, just close it.
                windowFrame.CloseFrame(0x10100u);
                return null;
            }

            return windowFrame;
        }

        #region IDisposable implementation

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Empty in this class; Dispose calls it with true, and derived factories can override it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public int CreateEditorInstance(uint grfCreateDoc, string pszMkDocument, string pszPhysicalView, IVsHierarchy pvHier, uint itemid, IntPtr punkDocDataExisting, out IntPtr ppunkDocView, out IntPtr ppunkDocData, out string pbstrEditorCaption, out Guid pguidCmdUI, out int pgrfCDW)
        {
            // Must run on the UI thread. All outputs are set first so every early return leaves
            // them defined; the command UI GUID is that of the concrete factory type.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(CreateEditorInstance));

            IVsTextLines textLines = null;

            ppunkDocView = IntPtr.Zero;
            ppunkDocData = IntPtr.Zero;
            pguidCmdUI = GetType().GUID;
            pgrfCDW = 0;
            pbstrEditorCaption = null;

            // check the flags...
            if ((grfCreateDoc & (VSConstants.CEF_OPENFILE | VSConstants.CEF_SILENT)) == 0)
            {
                return VSConstants.E_INVALIDARG;
            }

            // check for doc data cookie...
            if (punkDocDataExisting == IntPtr.Zero)
            {
                try
                {
                    // Relies on SetSite having stored the provider. If the registry service is not
                    // found, textLines stays null and the pane is created without a buffer.
                    ILocalRegistry registry = (ILocalRegistry)_serviceProvider.GetService(typeof(SLocalRegistry));
                    if (registry != null)
                    {
                        IntPtr rawTextLines;
                        var iidTextLines = typeof(IVsTextLines).GUID;
                        var clsidTextLines = typeof(VsTextBufferClass).GUID;

                        // The editor has to be an instance of IVsTextLines, so we ask the shell to create one explicitly
                        registry.CreateInstance(clsidTextLines, null, ref iidTextLines, 1u /* CIF_USEOLEIPCREATEINSTANCE */, out rawTextLines);
                        try
                        {
                            textLines = Marshal.GetObjectForIUnknown(rawTextLines) as IVsTextLines;
                        }
                        finally
                        {
                            // Releases the reference that CreateInstance put on the raw pointer;
                            // the runtime callable wrapper from GetObjectForIUnknown holds its
                            // own.
                            Marshal.Release(rawTextLines);
                        }

                        IObjectWithSite objectWithSite = (IObjectWithSite)textLines;
                        if (objectWithSite != null)
                        {
                            // The value we need to give to SetSite using native single inheritance and COM vtables is a pointer to the IOleServiceProvider interface
                            Microsoft.VisualStudio.OLE.Interop.IServiceProvider site = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)this._serviceProvider.GetService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider));
                            // Sites the new buffer on the shell's OLE service provider so it can
                            // reach shell services.
                            objectWithSite.SetSite(site);
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                if (_openFirstFrame)
                {
                    _openFirstFrame = false;
                    // Only the first call that sees existing doc data for a file on disk closes
                    // and reopens it; any later or non-file case just declines.
                    if (File.Exists(pszMkDocument))
                    {
                        // this is because when we open a document through this path, we get two frames (not sure why).
                        // So just open it the "long" way then close this one.
                        VsShellUtilities.IsDocumentOpen(SVSVSIXPackage.Instance, pszMkDocument, VSConstants.LOGVIEWID_Any, out var uiHierarchy, out var itemId, out var windowFrame);
                        // Closes the frame already showing this document, if one is found.
                        windowFrame?.CloseFrame(0x10200u);

                        var vsixService = SVSVSIXPackage.Container.GetService<IVSIXService>();

                        // The reopen waits for the main thread, which is busy running this method,
                        // so it happens only after this call has returned its decline to the
                        // shell.
                        System.Threading.Tasks.Task.Run(async () =>
                        {
                            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                            vsixService.GetDTE2().ItemOperations.OpenFile(pszMkDocument);
                        });

                    }

                    // VS_E_INCOMPATIBLEDOCDATA tells the shell this factory cannot use the
                    // existing doc data.
                    return VSConstants.VS_E_INCOMPATIBLEDOCDATA;
                }
                else
                {
                    return VSConstants.VS_E_INCOMPATIBLEDOCDATA;
                }
            }

            // One pane object serves as both document view and doc data, which is why TEditorPane
            // must implement IVsPersistDocData and IPersistFileFormat.
            var docView = new TEditorPane();
            docView.SetViewParameters(pszMkDocument, textLines);

            ppunkDocView = Marshal.GetIUnknownForObject(docView);
            ppunkDocData = Marshal.GetIUnknownForObject(docView);
            pbstrEditorCaption = String.Empty;
            return VSConstants.S_OK;
        }

        public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp)
        {
            // Wraps the shell's OLE provider so CreateEditorInstance can look services up by type.
            _serviceProvider = new ServiceProvider(psp);
            return VSConstants.S_OK;
        }

        public int Close()
        {
            return VSConstants.S_OK;
        }

        public int MapLogicalView(ref Guid rguidLogicalView, out string pbstrPhysicalView)
        {
            pbstrPhysicalView = null;       // initialize out parameter

            // we support only a single physical view
            if (VSConstants.LOGVIEWID_Primary == rguidLogicalView)        // primary view uses NULL as pbstrPhysicalView
            {
                return VSConstants.S_OK;
            }
            else if (VSConstants.LOGVIEWID_Designer == rguidLogicalView)
            {
                // The designer view also maps to the null physical view, so CreateFrame's
                // LOGVIEWID_Designer request reaches the same view as the primary one.
                return VSConstants.S_OK;
            }
            else
            {
                return VSConstants.E_NOTIMPL;   // you must return E_NOTIMPL for any unrecognized rguidLogicalView values
            }
        }
    }
}
