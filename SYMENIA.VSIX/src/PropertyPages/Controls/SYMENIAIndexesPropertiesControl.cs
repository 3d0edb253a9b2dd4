/*
 * Binds an index-management settings page to a Windows Forms panel, using a task label supplied by
 * the page, such as "Rebuild Index". ReloadProperties copies the page's values into the controls.
 * Each control event writes its value straight back to SettingsPage, and UpdateControlState
 * enables the rest of the panel only while the task checkbox is ticked. The index list is kept on
 * the page as one semicolon-separated string, with null or empty meaning all indexes. List edits
 * reach the page through the list's selection-change handler, not through the add and remove
 * buttons themselves.
 */
using System;
using System.Linq;
using Microsoft.VisualStudio.Shell;

namespace SYMENIA.VSIX.PropertyPages.Controls
{
    /// <summary>
    /// Index Management properties
    /// </summary>
    public partial class SYMENIAIndexesPropertiesControl : SYMENIAPropertyPageBase<SYMENIAIndexManagementBase>
    {
        /// <summary>
        /// Text for the task checkbox, applied on each reload rather than in the designer.
        /// </summary>
        private string _indexManagmentTask;
        public SYMENIAIndexesPropertiesControl(SYMENIAIndexManagementBase settingsPage, string indexManagementTask)
        {
            InitializeComponent();
            SettingsPage = settingsPage;
            _indexManagmentTask = indexManagementTask;
        }

        /// <summary>
        /// Loads the settings from the page properties to the UI
        /// </summary>
        internal void ReloadProperties()
        {
            PagePropertyLoadWrapper(() =>
            {
                ManageIndex.Checked = SettingsPage.EnableIndexManagement;
                ManageIndex.Text = _indexManagmentTask;
                EnvironmentName.Text = SettingsPage.EnvironmentName;
                Verbose.Checked = SettingsPage.VerboseOutput;
                LoadIndexNames(SettingsPage.Indexes);
            });
        }

        /// <summary>
        /// Null or empty selects All Indexes and leaves the list as it is. Otherwise the string is
        /// split on semicolons with empty parts dropped, so "a;;b;" fills the list with "a" and
        /// "b".
        /// </summary>
        private void LoadIndexNames(string indexes)
        {
            if (String.IsNullOrEmpty(indexes))
            {
                AllIndexes.Checked = true;
                return;
            }
            SelectedIndexes.Checked = true;
            IndexList.Items.Clear();
            IndexList.Items.AddRange(indexes.Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Remove is enabled only while a list item is selected, since its handler acts on the
        /// selection. The list, the name box and Add follow the Selected Indexes option.
        /// </summary>
        protected override void UpdateControlState()
        {
            EnvironmentName.Enabled = ManageIndex.Checked;
            Verbose.Enabled = ManageIndex.Checked;
            AllIndexes.Enabled = ManageIndex.Checked;
            SelectedIndexes.Enabled = ManageIndex.Checked;
            IndexList.Enabled = ManageIndex.Checked && SelectedIndexes.Checked;
            IndexName.Enabled = ManageIndex.Checked && SelectedIndexes.Checked;
            AddIndexName.Enabled = ManageIndex.Checked && SelectedIndexes.Checked;
            RemoveIndexName.Enabled = ManageIndex.Checked && SelectedIndexes.Checked && (IndexList.SelectedIndex != -1);
        }

        #region UI events handling
        private void ManageIndex_CheckedChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            UpdateControlState();
            SettingsPage.EnableIndexManagement = ManageIndex.Checked;
        }

        private void EnvironmentName_TextChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SettingsPage.EnvironmentName = EnvironmentName.Text;
        }

        private void Verbose_CheckedChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SettingsPage.VerboseOutput = Verbose.Checked;
        }

        /// <summary>
        /// Raised both when this option becomes checked and when it is cleared, and either way it
        /// clears Indexes; a null value loads back as All Indexes in LoadIndexNames.
        /// </summary>
        private void AllIndexes_CheckedChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            UpdateControlState();
            SettingsPage.Indexes = null;
        }

        /// <summary>
        /// Rejoins the current list with semicolons, so a list of "a" and "b" is stored as "a;b",
        /// and an empty list stores an empty string.
        /// </summary>
        private void SelectedIndexes_CheckedChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            UpdateControlState();
            SettingsPage.Indexes = string.Join(";", IndexList.Items.Cast<string>());
        }

        /// <summary>
        /// Persists the whole list on every selection change, which is how adds and removes reach
        /// the page. It then copies the selected item into the name box for editing or removal.
        /// </summary>
        private void IndexList_SelectedIndexChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            UpdateControlState();
            SettingsPage.Indexes = string.Join(";", IndexList.Items.Cast<string>());
            if (IndexList.SelectedIndex != -1)
            {
                IndexName.Text = IndexList.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// Adds only non-empty names not already listed, then selects the name so the selection
        /// change persists the list; a duplicate name simply becomes selected.
        /// </summary>
        private void AddIndexName_Click(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            if (!String.IsNullOrEmpty(IndexName.Text) && !IndexList.Items.Contains(IndexName.Text))
            {
                IndexList.Items.Add(IndexName.Text);
            }

            IndexList.SelectedItem = IndexName.Text;
        }

        /// <summary>
        /// Removes only the selected item; with no selection, UpdateControlState keeps this button
        /// disabled and the click does nothing.
        /// </summary>
        private void RemoveIndexName_Click(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            if (IndexList.SelectedIndex != -1)
            {
                IndexList.Items.Remove(IndexList.SelectedItem);
            }
        }
        #endregion

    }
}
