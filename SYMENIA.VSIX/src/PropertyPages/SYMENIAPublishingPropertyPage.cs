/*
 * Shows and stores the project's publish-after-build settings. BindProperties reads each project
 * property into a field and then asks the control to reload. ApplyChanges writes every field back
 * as a string and clears IsDirty. Booleans are stored as their ToString text. The three lists are
 * plain strings that the control splits on ';'.
 */
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using SYMENIA.VSIX.Project;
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
        /// <summary>
        /// Fields back the bound properties; loading writes them directly, so Set is not called
        /// while binding.
        /// </summary>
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
            // bool.ToString writes "True" or "False", which bool.TryParse reads back without
            // regard to case.
            Save(ProjectProperties.PublishItems, _publishOnBuild.ToString());
            // Every string is written as it stands, so a value left empty is saved empty.
            Save(ProjectProperties.PublishItemsEnvironment, _environmentName);
            Save(ProjectProperties.PublishItemsRepublish, _republishItems.ToString());
            Save(ProjectProperties.PublishItemsRelated, _related.ToString());
            Save(ProjectProperties.PublishItemsSubItems, _subItems.ToString());
            Save(ProjectProperties.PublishItemsTargets, _targets);
            Save(ProjectProperties.PublishItemsLanguages, _languages);
            Save(ProjectProperties.PublishItemsPaths, _paths);
            IsDirty = false;
            return VSConstants.S_OK;
        }

        protected override void BindProperties()
        {
            // A missing or unreadable value makes TryParse return false and leaves the field
            // false, so publishing is off by default.
            bool.TryParse(Load(ProjectProperties.PublishItems), out _publishOnBuild);
            bool.TryParse(Load(ProjectProperties.PublishItemsRepublish), out _republishItems);
            bool.TryParse(Load(ProjectProperties.PublishItemsRelated), out _related);
            bool.TryParse(Load(ProjectProperties.PublishItemsSubItems), out _subItems);
            // The control splits the lists without a null check.
            _environmentName = Load(ProjectProperties.PublishItemsEnvironment) ?? string.Empty;
            // An empty string means no targets; the control would otherwise split null.
            _targets = Load(ProjectProperties.PublishItemsTargets) ?? string.Empty;
            _languages = Load(ProjectProperties.PublishItemsLanguages) ?? string.Empty;
            _paths = Load(ProjectProperties.PublishItemsPaths) ?? string.Empty;
            ((SYMENIAPublishingPropertiesControl)SettingsControl).ReloadProperties();
        }
    }
}
