/*
 * A COM-visible Visual Studio property page that holds the serialization push settings in fields,
 * exposes them through SERPush properties and uses a SYMENIASerializationPushPropertiesControl as
 * its UI. BindProperties reads each setting from the project file into the fields and asks the
 * control to reload. The control's handlers write back through the property setters, which mark
 * the page dirty. ApplyChanges writes every field back to the project file and clears the dirty
 * flag. Booleans and the enum are stored as text and parsed again on read.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SYMENIA.VSIX.PropertyPages.Controls;
using SYMENIA.VSIX.Project;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Task = System.Threading.Tasks.Task;

namespace SYMENIA.VSIX.PropertyPages
{
    [ComVisible(true)]
    [Guid("1C2D2D8F-07E5-4F8E-A4ED-FF30B2B708BA")]
    public class SYMENIASerializationPushPropertyPage : SettingsPageBase
    {
        /// <summary>
        /// Backing fields for the properties below. ApplyChanges and BindProperties use them
        /// directly, which skips the setters' UI-thread check and dirty marking.
        /// </summary>
        private bool _pushItems;
        private IncludeExcludeModule _includeExcludeModules;
        private string _selectedModuleNames;
        private string _environmentName;
        private bool _doWhatIf;
        private bool _skipFileSystemValidation;
        private bool _publishOnPush;

        public SYMENIASerializationPushPropertyPage()
        {
            Name = "Serialized Items Push";
            // The control receives this page so its handlers can write to the properties.
            SettingsControl = new SYMENIASerializationPushPropertiesControl(this);
        }

        [Category("Item Push")]
        [DisplayName("Push Items")]
        [Description("If enabled, a package is created during the build.")]
        public bool SERPushDuringBuild
        {
            get
            {
                return _pushItems;
            }
            set
            {
                // Every setter here requires the UI thread and sets IsDirty even when the new
                // value equals the old one.
                Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread();
                _pushItems = value;
                IsDirty = true;
            }
        }

        [Category("Item Push")]
        [DisplayName("Include/Exclude modules")]
        [Description("Chooses how the Selected Modules Names list is handled.")]
        public IncludeExcludeModule SERPushItemsIncludeExcludeModules
        {
            get
            {
                return _includeExcludeModules;
            }
            set
            {
                Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread();
                _includeExcludeModules = value;
                IsDirty = true;
            }
        }

        [Category("Item Push")]
        [DisplayName("Selected Module Names")]
        [Description("A semicolon(';') seperated list of module names to include or exclude.")]
        public string SERPushSelectedModuleNames
        {
            get
            {
                return _selectedModuleNames;
            }
            set
            {
                Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread();
                _selectedModuleNames = value;
                IsDirty = true;
            }
        }

        [Category("Item Push")]
        [DisplayName("Environment Name")]
        [Description("Name of the target environment for pushing items")]
        public string SERPushEnvironmentName
        {
            get
            {
                return _environmentName;
            }
            set
            {
                Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread();
                _environmentName = value;
                IsDirty = true;
            }
        }

        [Category("Item Push")]
        [DisplayName("Do What If Push")]
        [Description("If enabled, the push shows all messages that would be generated during the push without updating anything.")]
        public bool SERPushDoWhatIf
        {
            get
            {
                return _doWhatIf;
            }
            set
            {
                Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread();
                _doWhatIf = value;
                IsDirty = true;
            }
        }

        [Category("Item Push")]
        [DisplayName("Skip File System validation")]
        [Description("If enabled, file system validation is skipped during the push.")]
        public bool SERPushSkipFileSystemValidation
        {
            get
            {
                return _skipFileSystemValidation;
            }
            set
            {
                Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread();
                _skipFileSystemValidation = value;
                IsDirty = true;
            }
        }

        [Category("Item Push")]
        [DisplayName("Publish synced items")]
        [Description("If enabled, the synced items are published. Not recommend for use with the publishing service.")]
        public bool SERPublishOnPush
        {
            get
            {
                return _publishOnPush;
            }
            set
            {
                Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread();
                _publishOnPush = value;
                IsDirty = true;
            }
        }

        protected override int ApplyChanges()
        {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread();

            // bool.ToString ignores the provider and yields "True" or "False", which bool.TryParse
            // in BindProperties reads back without regard to case.
            SetConfigProperty(ProjectProperties.SERPushDuringBuild, _PersistStorageType.PST_PROJECT_FILE,
                   _pushItems.ToString(System.Threading.Thread.CurrentThread.CurrentCulture));
            SetConfigProperty(ProjectProperties.SERWhatIfPush, _PersistStorageType.PST_PROJECT_FILE,
                   _doWhatIf.ToString(System.Threading.Thread.CurrentThread.CurrentCulture));
            SetConfigProperty(ProjectProperties.SERSkipFilesystemValidation, _PersistStorageType.PST_PROJECT_FILE,
                   _skipFileSystemValidation.ToString(System.Threading.Thread.CurrentThread.CurrentCulture));
            // The enum is stored by member name, a form Enum.TryParse in BindProperties accepts.
            SetConfigProperty(ProjectProperties.SERIncludeExcludePushModules, _PersistStorageType.PST_PROJECT_FILE, _includeExcludeModules.ToString());
            SetConfigProperty(ProjectProperties.SERSelectedPushModules, _PersistStorageType.PST_PROJECT_FILE, _selectedModuleNames);
            SetConfigProperty(ProjectProperties.SERPushEnvironment, _PersistStorageType.PST_PROJECT_FILE, _environmentName);
            SetConfigProperty(ProjectProperties.SERPublishOnPush, _PersistStorageType.PST_PROJECT_FILE,
                   _publishOnPush.ToString(System.Threading.Thread.CurrentThread.CurrentCulture));

            // Clearing IsDirty only after all writes marks nothing as pending; S_OK reports
            // success to the host.
            IsDirty = false;
            return VSConstants.S_OK;
        }

        protected override void BindProperties()
        {
            Microsoft.VisualStudio.Shell.ThreadHelper.ThrowIfNotOnUIThread();

            // TryParse writes its out argument even when parsing fails: false for bool, and the
            // zero value for IncludeExcludeModule. A missing or unreadable property therefore ends
            // up as that value rather than these presets.
            _pushItems = false;
            _doWhatIf = false;
            _skipFileSystemValidation = false;
            _includeExcludeModules = IncludeExcludeModule.IncludeAll;

            bool.TryParse(GetConfigProperty(ProjectProperties.SERPushDuringBuild, _PersistStorageType.PST_PROJECT_FILE),
                out _pushItems);
            bool.TryParse(GetConfigProperty(ProjectProperties.SERWhatIfPush, _PersistStorageType.PST_PROJECT_FILE),
                out _doWhatIf);
            bool.TryParse(GetConfigProperty(ProjectProperties.SERSkipFilesystemValidation, _PersistStorageType.PST_PROJECT_FILE),
                out _skipFileSystemValidation);
            bool.TryParse(GetConfigProperty(ProjectProperties.SERPublishOnPush, _PersistStorageType.PST_PROJECT_FILE),
                out _publishOnPush);
            Enum.TryParse(GetConfigProperty(ProjectProperties.SERIncludeExcludePushModules, _PersistStorageType.PST_PROJECT_FILE),
                out _includeExcludeModules);
            // A missing property becomes an empty string, which LoadModuleNames splits into no
            // selection.
            _selectedModuleNames = GetConfigProperty(ProjectProperties.SERSelectedPushModules, _PersistStorageType.PST_PROJECT_FILE) ?? string.Empty;
            // The control reload that follows waits for the service, so the controls may be filled
            // only after this method returns.
            _environmentName = GetConfigProperty(ProjectProperties.SERPushEnvironment, _PersistStorageType.PST_PROJECT_FILE) ?? string.Empty;
            ((SYMENIASerializationPushPropertiesControl)SettingsControl).ReloadProperties();
        }
    }
}
