using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using SYMENIA.VSIX.PropertyPages.Controls;

namespace SYMENIA.VSIX.PropertyPages
{
    /// <summary>
    /// Publishing after the build: the environment, republish, related and sub-items, and the target, language and
    /// path lists (kept as ';'-separated text).
    /// </summary>
    [ComVisible(true)]
    [Guid("272D7D53-3509-4E30-893B-A0CFB849EB47")]
    public class SYMENIAPublishingPropertyPage : SettingsPageBase
    {
        private bool _publishOnBuild, _republishItems, _related, _subItems;
        private string _environmentName, _targets, _languages, _paths;

        public SYMENIAPublishingPropertyPage()
        {
            Name = "Publishing";
            SettingsControl = new SYMENIAPublishingPropertiesControl(this);
        }

        public bool PublishOnBuild { get => _publishOnBuild; set => Set(ref _publishOnBuild, value); }

        public string EnvironmentName { get => _environmentName; set => Set(ref _environmentName, value); }

        public bool RepublishItems { get => _republishItems; set => Set(ref _republishItems, value); }

        public bool Related { get => _related; set => Set(ref _related, value); }

        public bool SubItems { get => _subItems; set => Set(ref _subItems, value); }

        public string Targets { get => _targets; set => Set(ref _targets, value); }

        public string Languages { get => _languages; set => Set(ref _languages, value); }

        public string Paths { get => _paths; set => Set(ref _paths, value); }

        protected override int ApplyChanges()
        {
            Save("PublishOnBuild", _publishOnBuild.ToString());
            Save("PublishEnvironment", _environmentName);
            Save("PublishRepublishItems", _republishItems.ToString());
            Save("PublishRelated", _related.ToString());
            Save("PublishSubItems", _subItems.ToString());
            Save("PublishTargets", _targets);
            Save("PublishLanguages", _languages);
            Save("PublishPaths", _paths);
            IsDirty = false;
            return VSConstants.S_OK;
        }

        protected override void BindProperties()
        {
            bool.TryParse(Load("PublishOnBuild"), out _publishOnBuild);
            bool.TryParse(Load("PublishRepublishItems"), out _republishItems);
            bool.TryParse(Load("PublishRelated"), out _related);
            bool.TryParse(Load("PublishSubItems"), out _subItems);
            // The control splits the lists without a null check.
            _environmentName = Load("PublishEnvironment") ?? string.Empty;
            _targets = Load("PublishTargets") ?? string.Empty;
            _languages = Load("PublishLanguages") ?? string.Empty;
            _paths = Load("PublishPaths") ?? string.Empty;
            ((SYMENIAPublishingPropertiesControl)SettingsControl).ReloadProperties();
        }

        private string Load(string name) => GetConfigProperty(name, _PersistStorageType.PST_PROJECT_FILE);

        private void Save(string name, string value) => SetConfigProperty(name, _PersistStorageType.PST_PROJECT_FILE, value);
    }
}
