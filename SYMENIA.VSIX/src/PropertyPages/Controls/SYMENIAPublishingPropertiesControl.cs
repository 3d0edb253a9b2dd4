/*
 * Binds the publishing settings page to a Windows Forms panel. ReloadProperties fills the controls
 * from SettingsPage, and each checkbox or text handler writes its value straight back. The three
 * EditableListBox controls are stored on the page as delimited strings: targets and paths are
 * joined with semicolons, languages with commas, and all three are split on either character when
 * loaded. Most options are enabled only while Publish on build is ticked, and the related-items
 * and subitems options also need at least one publish path.
 */
using System;
using System.Linq;
using Microsoft.VisualStudio.Shell;


namespace SYMENIA.VSIX.PropertyPages.Controls
{
    /// <summary>
    /// GUI of the SYMENIA Publishing property page
    /// </summary>
    public partial class SYMENIAPublishingPropertiesControl : SYMENIAPropertyPageBase<SYMENIAPublishingPropertyPage>
    {
        public SYMENIAPublishingPropertiesControl(SYMENIAPublishingPropertyPage propertyPage)
        {
            InitializeComponent();
            SettingsPage = propertyPage;
            // Subscribe to list SelectedIndexChanged events for eventual property update when done implicetly by
            // adding/deleting items programatically without changing the text of individula items
            TargetsList.EditableList.SelectedIndexChanged += TargetsList_SelectedIndexChanged;
            LanguagesList.EditableList.SelectedIndexChanged += LanguagesList_SelectedIndexChanged;
            // If list is modified programatically by adding/deleting Item elements directly it does
            // not update the property
            PublishPaths.EditableList.SelectedIndexChanged += PublishPaths_SelectedIndexChanged;
        }
        /// <summary>
        /// Loads the settings from the page properties to the UI
        /// </summary>
        internal void ReloadProperties()
        {
            PagePropertyLoadWrapper(() =>
            {
                PublishOnBuild.Checked = SettingsPage.PublishOnBuild;
                EnvironmentName.Text = SettingsPage.EnvironmentName;
                RepublishItems.Checked = SettingsPage.RepublishItems;
                Related.Checked = SettingsPage.Related;
                SubItems.Checked = SettingsPage.SubItems;
                LoadListControl(TargetsList, SettingsPage.Targets);
                LoadListControl(LanguagesList, SettingsPage.Languages);
                LoadListControl(PublishPaths, SettingsPage.Paths);
                // Runs after the lists are loaded because it reads the publish path count; with no
                // paths it also clears Related and SubItems.
                UpdateSingleItemPublishingOptions();
            });
        }

        /// <summary>
        /// Related and SubItems are not set here directly; UpdateSingleItemPublishingOptions
        /// applies both the Publish on build condition and the publish-path condition to them.
        /// </summary>
        protected override void UpdateControlState()
        {
            EnvironmentName.Enabled = PublishOnBuild.Checked;
            RepublishItems.Enabled = PublishOnBuild.Checked;
            TargetsList.Enabled = PublishOnBuild.Checked;
            LanguagesList.Enabled = PublishOnBuild.Checked;
            PublishPaths.Enabled = PublishOnBuild.Checked;
            UpdateSingleItemPublishingOptions();
        }

        /// <summary>
        /// Splits on both separators so either joined form loads back, so "en,de" and "en;de" each
        /// give two items. Empty parts are dropped, and the existing items are replaced.
        /// </summary>
        private void LoadListControl(EditableListBox listControl, string values)
        {
            string[] items = values.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            listControl.EditableList.Items.Clear();
            listControl.EditableList.Items.AddRange(items);
        }


        #region UI eventing
        private void TargetsList_SelectedIndexChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Assigns only when the joined list differs from the stored value, so a selection
            // change with no edit leaves Targets untouched.
            var newList = string.Join(";", TargetsList.EditableList.Items.Cast<string>());
            if (newList != SettingsPage.Targets)
            {
                SettingsPage.Targets = newList;
            }
        }

        private void LanguagesList_SelectedIndexChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Joined with commas, unlike the other two lists; LoadListControl accepts either
            // separator on reload.
            var newList = string.Join(",", LanguagesList.EditableList.Items.Cast<string>());
            if (newList != SettingsPage.Languages)
            {
                SettingsPage.Languages = newList;
            }
        }

        private void PublishPaths_SelectedIndexChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // Same compare-then-assign pattern as the targets list, joined with semicolons.
            var newPathList = string.Join(";", PublishPaths.EditableList.Items.Cast<string>());
            if (newPathList != SettingsPage.Paths)
            {
                SettingsPage.Paths = newPathList;
            }
        }

        private void PublishOnBuild_CheckedChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SettingsPage.PublishOnBuild = PublishOnBuild.Checked;
            // The page value is stored before the enabled state is refreshed, and the refresh can
            // also clear Related and SubItems when no paths exist.
            UpdateControlState();
        }

        private void RepublishItems_CheckedChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SettingsPage.RepublishItems = RepublishItems.Checked;
        }

        private void EnvironmentName_TextChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SettingsPage.EnvironmentName = EnvironmentName.Text;
        }
        private void Related_CheckedChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SettingsPage.Related = Related.Checked;
        }

        private void SubItems_CheckedChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SettingsPage.SubItems = SubItems.Checked;
        }

        /// <summary>
        /// Unlike the selection handler, this only refreshes the single-item options and does not
        /// write Paths.
        /// </summary>
        private void PublishPaths_ItemsChanged(object sender, EventArgs e)
        {
            UpdateSingleItemPublishingOptions();
        }

        private void UpdateSingleItemPublishingOptions()
        {
            // Unchecking raises Related_CheckedChanged and SubItems_CheckedChanged, so with an
            // empty path list both page values become false, not just the boxes.
            var enable = PublishPaths.EditableList.Items.Count != 0;
            if (!enable)
            {
                Related.Checked = false;
                SubItems.Checked = false;
            }
            Related.Enabled = PublishOnBuild.Checked && enable;
            SubItems.Enabled = PublishOnBuild.Checked && enable;
        }
        #endregion
    }
}
