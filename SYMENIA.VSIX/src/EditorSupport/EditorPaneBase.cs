/*
 * Hosts a new TControl as the content of a Visual Studio document pane, and makes the pane its own
 * document data through IVsPersistDocData and IPersistFileFormat. The base members track only the
 * file name. They report the document as never dirty and never reloadable, and they treat a save
 * as successful without writing anything. Subclasses override Load, SaveDocData and the dirty
 * check to do real work. The shell routes its persistence calls through these overridable members.
 * So _fileName must be set by Load, LoadDocData, SetViewParameters or RenameDocData before
 * GetCurFile or GetFormatList read it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using SYMENIA.VSIX.Contracts;

namespace SYMENIA.VSIX.EditorSupport
{
    /// <summary>
    /// Document pane that hosts a WPF control for one file. The file is both the view and the document
    /// data; subclasses load and save it through their view models.
    /// </summary>
    public abstract class EditorPaneBase<TFactory, TControl> : WindowPane, IEditorPaneViewSupport, IVsPersistDocData, IPersistFileFormat, ISICEditorPane
        where TFactory : IVsEditorFactory
        where TControl : UserControl, new()
    {
        /// <summary>
        /// The pane offers a single file format. InitNew accepts only index 0, and GetCurFile
        /// always reports it.
        /// </summary>
        private const uint FormatIndex = 0;
        private string _fileName;
        /// <summary>
        /// Held only so Dispose can release the COM buffer.
        /// </summary>
        private IVsTextLines _textLines;

        protected EditorPaneBase()
        {
            Control = new TControl();
            Content = Control;
            // Falls back to the null logger factory when the package container is not built yet,
            // so Logger is never null.
            Logger = (SVSVSIXPackage.Container?.GetService<ILoggerFactory>() ?? NullLoggerFactory.Instance).CreateLogger(GetType().Name);
        }

        public TControl Control { get; }

        public IVsWindowFrame Frame { get; set; }

        protected ILogger Logger { get; }

        protected string FileName => _fileName;

        /// <summary>
        /// The caption of the hosting frame.
        /// </summary>
        public string Caption
        {
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                // Before a frame is assigned, Frame is null and setting the caption does nothing.
                Frame?.SetProperty((int)__VSFPROPID.VSFPROPID_Caption, value);
            }
        }

        public void SetViewParameters(string fileName, IVsTextLines textLines)
        {
            _fileName = fileName;
            _textLines = textLines;
        }

        /// <summary>
        /// Overrides should call the base method, or _fileName stays unset and GetCurFile reports
        /// no file.
        /// </summary>
        public virtual int Load(string pszFilename, uint grfMode, int fReadOnly)
        {
            _fileName = pszFilename;
            return VSConstants.S_OK;
        }

        public virtual int Close() => VSConstants.S_OK;

        public virtual int IsDocDataDirty(out int pfDirty)
        {
            // The base pane is never dirty, so the shell never prompts to save it.
            pfDirty = 0;
            return VSConstants.S_OK;
        }

        public virtual int IsDocDataReloadable(out int pfReloadable)
        {
            pfReloadable = 0;
            return VSConstants.S_OK;
        }

        public virtual int ReloadDocData(uint grfFlags) => VSConstants.S_OK;

        public virtual int SaveDocData(VSSAVEFLAGS dwSave, out string pbstrMkDocumentNew, out int pfSaveCanceled)
        {
            // A save keeps the same document name and is never cancelled.
            pbstrMkDocumentNew = _fileName;
            pfSaveCanceled = 0;
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.GetGuidEditorType(out Guid pClassID) => ((IPersistFileFormat)this).GetClassID(out pClassID);

        /// <summary>
        /// An untitled document goes through InitNew with index 0, so it always succeeds.
        /// </summary>
        int IVsPersistDocData.SetUntitledDocPath(string pszDocDataPath) => ((IPersistFileFormat)this).InitNew(FormatIndex);

        int IVsPersistDocData.LoadDocData(string pszMkDocument) => Load(pszMkDocument, 0, 0);

        int IVsPersistDocData.OnRegisterDocData(uint docCookie, IVsHierarchy pHierNew, uint itemidNew) => VSConstants.S_OK;

        int IVsPersistDocData.RenameDocData(uint grfAttribs, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew)
        {
            _fileName = pszMkDocumentNew;
            return VSConstants.S_OK;
        }

        int IPersistFileFormat.GetClassID(out Guid pClassID)
        {
            // The class ID is the GUID of the editor factory type. Both GetGuidEditorType and
            // IPersist.GetClassID report the factory through this method.
            pClassID = typeof(TFactory).GUID;
            return VSConstants.S_OK;
        }

        int Microsoft.VisualStudio.OLE.Interop.IPersist.GetClassID(out Guid pClassID) => ((IPersistFileFormat)this).GetClassID(out pClassID);

        int IPersistFileFormat.IsDirty(out int pfIsDirty) => IsDocDataDirty(out pfIsDirty);

        int IPersistFileFormat.InitNew(uint nFormatIndex) => nFormatIndex == FormatIndex ? VSConstants.S_OK : VSConstants.E_INVALIDARG;

        /// <summary>
        /// None of the arguments are passed on: an override of SaveDocData sees only VSSAVE_Save
        /// and the current _fileName, not pszFilename.
        /// </summary>
        int IPersistFileFormat.Save(string pszFilename, int fRemember, uint nFormatIndex)
            => SaveDocData(VSSAVEFLAGS.VSSAVE_Save, out _, out _);

        int IPersistFileFormat.SaveCompleted(string pszFilename) => VSConstants.S_OK;

        int IPersistFileFormat.GetCurFile(out string ppszFilename, out uint pnFormatIndex)
        {
            ppszFilename = _fileName;
            pnFormatIndex = FormatIndex;
            return VSConstants.S_OK;
        }

        int IPersistFileFormat.GetFormatList(out string ppszFormatList)
        {
            // For "a.module.json" the extension is ".json", giving ".json files
            // (*.json)\n*.json\n", a description and filter pair separated by newlines. With no
            // file name, the extension is null and the text becomes " files (*)\n*\n".
            ppszFormatList = $"{Path.GetExtension(_fileName)} files (*{Path.GetExtension(_fileName)})\n*{Path.GetExtension(_fileName)}\n";
            return VSConstants.S_OK;
        }

        protected override void Dispose(bool disposing)
        {
            // Released only on an explicit dispose; nulling the field keeps a second dispose from
            // releasing it again.
            if (disposing && _textLines != null)
            {
                Marshal.ReleaseComObject(_textLines);
                _textLines = null;
            }
            base.Dispose(disposing);
        }
    }
}
