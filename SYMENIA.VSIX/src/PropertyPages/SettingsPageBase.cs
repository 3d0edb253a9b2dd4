using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SYMENIA.VSIX.Project;

namespace SYMENIA.VSIX.PropertyPages
{
    /// <summary>
    /// A project property page (COM IPropertyPage) that hosts a WinForms control and keeps its values as
    /// project properties through the project's IVsBuildPropertyStorage.
    /// </summary>
    [ComVisible(true)]
    public abstract class SettingsPageBase : IPropertyPage
    {
        private IPropertyPageSite _site;
        private IVsBuildPropertyStorage _storage;
        private bool _isDirty;

        public string Name { get; set; }

        public Control SettingsControl { get; set; }

        /// <summary>
        /// True while the control is filled from the stored values; changes made then do not mark the page dirty.
        /// </summary>
        public bool UpdatingProperties { get; set; }

        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                if (UpdatingProperties || _isDirty == value)
                {
                    return;
                }

                _isDirty = value;
                _site?.OnStatusChange((uint)(value ? PROPPAGESTATUS.PROPPAGESTATUS_DIRTY : PROPPAGESTATUS.PROPPAGESTATUS_CLEAN));
            }
        }

        protected abstract int ApplyChanges();

        protected abstract void BindProperties();

        public string GetConfigProperty(string propertyName, _PersistStorageType storageType)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return _storage != null && ErrorHandler.Succeeded(_storage.GetPropertyValue(propertyName, string.Empty, (uint)storageType, out var value)) ? value : null;
        }

        public void SetConfigProperty(string propertyName, _PersistStorageType storageType, string value)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            if (_storage != null && value != GetConfigProperty(propertyName, storageType))
            {
                ErrorHandler.ThrowOnFailure(_storage.SetPropertyValue(propertyName, string.Empty, (uint)storageType, value ?? string.Empty));
            }
        }

        /// <summary>
        /// A property as the project file holds it.
        /// </summary>
        protected string Load(string name) => GetConfigProperty(name, _PersistStorageType.PST_PROJECT_FILE);

        protected void Save(string name, string value) => SetConfigProperty(name, _PersistStorageType.PST_PROJECT_FILE, value);

        /// <summary>
        /// Stores a value typed into the page and marks the page dirty.
        /// </summary>
        protected void Set<T>(ref T field, T value)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            field = value;
            IsDirty = true;
        }

        public void SetPageSite(IPropertyPageSite pPageSite) => _site = pPageSite;

        public void Activate(IntPtr hWndParent, RECT[] pRect, int bModal)
        {
            SettingsControl.CreateControl();
            NativeMethods.SetParent(SettingsControl.Handle, hWndParent);
            Move(pRect);
        }

        public void Deactivate() => SettingsControl?.Dispose();

        public void GetPageInfo(PROPPAGEINFO[] pPageInfo)
        {
            var size = SettingsControl.Size;
            pPageInfo[0].cb = (uint)Marshal.SizeOf(typeof(PROPPAGEINFO));
            pPageInfo[0].pszTitle = Name;
            pPageInfo[0].SIZE.cx = size.Width;
            pPageInfo[0].SIZE.cy = size.Height;
        }

        /// <summary>
        /// Takes the property storage of the first object's project (the project designer passes browse objects)
        /// and loads the stored values.
        /// </summary>
        public void SetObjects(uint cObjects, object[] ppunk)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            _storage = null;
            if (cObjects > 0 && ppunk?[0] is IVsBrowseObject browseObject
                && ErrorHandler.Succeeded(browseObject.GetProjectItem(out var hierarchy, out _)))
            {
                _storage = hierarchy as IVsBuildPropertyStorage;
            }

            if (_storage != null)
            {
                BindProperties();
            }
        }

        public void Show(uint nCmdShow)
        {
            SettingsControl.Visible = nCmdShow != 0;
            if (SettingsControl.Visible)
            {
                SettingsControl.Show();
            }
        }

        public void Move(RECT[] pRect)
        {
            var r = pRect[0];
            SettingsControl.Bounds = new Rectangle(r.left, r.top, r.right - r.left, r.bottom - r.top);
        }

        public int IsPageDirty() => IsDirty ? VSConstants.S_OK : VSConstants.S_FALSE;

        public int Apply() => IsDirty ? ApplyChanges() : VSConstants.S_OK;

        public void Help(string pszHelpDir)
        {
        }

        public int TranslateAccelerator(MSG[] pMsg) => VSConstants.S_FALSE;
    }

    /// <summary>
    /// The values every index management page (populate schema, rebuild index) keeps.
    /// </summary>
    public abstract class SYMENIAIndexManagementBase : SettingsPageBase
    {
        public abstract bool EnableIndexManagement { get; set; }

        public abstract string EnvironmentName { get; set; }

        public abstract bool VerboseOutput { get; set; }

        public abstract string Indexes { get; set; }
    }
}
