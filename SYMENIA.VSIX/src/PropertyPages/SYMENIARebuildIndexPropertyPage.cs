/*
 * A COM-visible Visual Studio property page for the rebuild-index build setting, pairing four
 * backing fields with the shared index properties control. BindProperties reads RebuildIndex,
 * RebuildIndexVerbose, RebuildIndexEnvironment and RebuildIndexIndexes from the project file, then
 * pushes them into the control. The control writes edits back through the overridden properties,
 * each of which marks the page dirty. ApplyChanges writes the four fields back to the project file
 * and clears the dirty flag.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SYMENIA.VSIX.PropertyPages.Controls;

namespace SYMENIA.VSIX.PropertyPages
{
    /// <summary>
    /// The fixed Guid identifies this page to COM, so changing it makes it a different page.
    /// </summary>
    [ComVisible(true)]
    [Guid("6203D125-B00D-4366-B762-5C40B35D3894")]
    public class SYMENIARebuildIndexPropertyPage : SYMENIAIndexManagementBase
    {
        private bool _rebuildIndex;
        private string _environmentName;
        private bool _verboseOutput;
        private string _indexes;

        /// <summary>
        /// Initializes a new instance of the <see cref="SYMENIARebuildIndexPropertyPage" /> class.
        /// </summary>
        public SYMENIARebuildIndexPropertyPage()
        {
            Name = "Rebuild Index";
            // The task text becomes the label of the control's enable checkbox on each reload.
            SettingsControl = new SYMENIAIndexesPropertiesControl(this, "Rebuild Index");
        }

        /// <summary>
        /// Rebuild index
        /// </summary>
        [Category("Rebuild Index")]
        [DisplayName("Rebuild Index")]
        [Description("If enabled, indexes are rebuilt during the build.")]
        public override bool EnableIndexManagement
        {
            get
            { return _rebuildIndex; }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                _rebuildIndex = value;
                // Set on every assignment, even if the value is unchanged, so any control event
                // marks the page as needing ApplyChanges.
                IsDirty = true;
            }
        }

        /// <summary>
        /// Environment Name
        /// </summary>
        [Category("Index Schema")]
        [DisplayName("Environment Name")]
        [Description("Environment to where the index will be rebuilt.")]
        public override string EnvironmentName
        {
            get
            { return _environmentName; }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                _environmentName = value;
                IsDirty = true;
            }
        }

        /// <summary>
        /// Verbose output
        /// </summary>
        [Category("Index Schema")]
        [DisplayName("Verbose Output")]
        [Description("If enabled, build emits verbose output.")]
        public override bool VerboseOutput
        {
            get
            { return _verboseOutput; }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                _verboseOutput = value;
                IsDirty = true;
            }
        }

        /// <summary>
        /// The list of indexes or nulls if all indexes should be rebuilt.
        /// </summary>
        [Category("Index Schema")]
        [DisplayName("Indexes")]
        [Description("A semicolon (;) seperated list of inexes to rebuild.")]
        public override string Indexes
        {
            get
            { return _indexes; }
            set
            {
                ThreadHelper.ThrowIfNotOnUIThread();
                _indexes = value;
                // Null here means all indexes: the control assigns null when All Indexes is chosen
                // and loads null back as that option.
                IsDirty = true;
            }
        }

        /// <summary>
        /// Persist the new settings to the project file
        /// </summary>
        protected override int ApplyChanges()
        {
            // Booleans are written with bool.ToString, which yields "True" or "False" whatever the
            // culture, matching what bool.TryParse accepts in BindProperties.
            ThreadHelper.ThrowIfNotOnUIThread();

            // Write changed property values to project file
            SetConfigProperty("RebuildIndex", _PersistStorageType.PST_PROJECT_FILE,
                _rebuildIndex.ToString(System.Threading.Thread.CurrentThread.CurrentCulture));
            SetConfigProperty("RebuildIndexEnvironment", _PersistStorageType.PST_PROJECT_FILE, _environmentName);
            SetConfigProperty("RebuildIndexVerbose", _PersistStorageType.PST_PROJECT_FILE,
                _verboseOutput.ToString(System.Threading.Thread.CurrentThread.CurrentCulture));
            // A null _indexes, meaning all indexes, is passed to SetConfigProperty as it is.
            SetConfigProperty("RebuildIndexIndexes", _PersistStorageType.PST_PROJECT_FILE, _indexes);

            // Cleared only after all four writes, so the page reports clean once the project file
            // holds the current values.
            IsDirty = false;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Loads the settings from the project file
        /// </summary>
        protected override void BindProperties()
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // These are the defaults for missing values. bool.TryParse also writes false on
            // failure, so a missing or malformed RebuildIndex reads as disabled.
            _rebuildIndex = false;
            _verboseOutput = false;
            _indexes = String.Empty;

            // Load property settings from project file
            bool.TryParse(GetConfigProperty("RebuildIndex", _PersistStorageType.PST_PROJECT_FILE), out _rebuildIndex);
            bool.TryParse(GetConfigProperty("RebuildIndexVerbose", _PersistStorageType.PST_PROJECT_FILE), out _verboseOutput);
            // The environment falls back to an empty string, so the text box never receives null.
            _environmentName = GetConfigProperty("RebuildIndexEnvironment", _PersistStorageType.PST_PROJECT_FILE) ?? string.Empty;
            // Indexes stays null when absent, which the control shows as All Indexes; the control
            // is reloaded only after all four fields are set.
            _indexes = GetConfigProperty("RebuildIndexIndexes", _PersistStorageType.PST_PROJECT_FILE);

            // Refresh the UI
            ((SYMENIAIndexesPropertiesControl)SettingsControl).ReloadProperties();
        }
    }
}
