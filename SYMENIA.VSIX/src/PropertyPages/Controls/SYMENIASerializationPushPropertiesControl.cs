/*
 * Edits the serialization push settings: each control change is written straight into the owning
 * property page. ReloadProperties fills the controls from that page once the service is available.
 * It sets the check boxes and text, builds the module list from the configuration's module
 * namespaces (ticking those named in the stored list), and then sets the include/exclude radio.
 * Each of these assignments can raise the matching change handler. UpdateControlState ties
 * enablement to the push check box and the radio choice.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using SYMENIA.PermissiveParser.Models;
using SYMENIA.VSIX.Project;

namespace SYMENIA.VSIX.PropertyPages.Controls
{
    internal partial class SYMENIASerializationPushPropertiesControl : SYMENIAPropertyPageBase<SYMENIASerializationPushPropertyPage>
    {
        public SYMENIASerializationPushPropertiesControl(SYMENIASerializationPushPropertyPage settingsPage)
        {
            InitializeComponent();
            SettingsPage = settingsPage;
            // Attached here in addition to the designer's SelectedIndexChanged, so the stored list
            // is rewritten as a box is ticked, before CheckedItems reflects the change.
            ModuleList.ItemCheck += ModuleList_ItemCheck;
        }

        internal void ReloadProperties()
        {
            PagePropertyLoadWrapper(() =>
            {
                PushDuringBuild.Checked = SettingsPage.SERPushDuringBuild;
                WhatIfPush.Checked = SettingsPage.SERPushDoWhatIf;
                SkipFilesystemValidation.Checked = SettingsPage.SERPushSkipFileSystemValidation;
                PublishOnPush.Checked = SettingsPage.SERPublishOnPush;
                EnvironmentName.Text = SettingsPage.SERPushEnvironmentName;
                // The list is loaded before the radio is set, so when IncludeAll is restored,
                // UpdateControlState can untick the freshly added items.
                LoadModuleNames(SettingsPage.SERPushSelectedModuleNames);

                switch (SettingsPage.SERPushItemsIncludeExcludeModules)
                {
                    case IncludeExcludeModule.IncludeAll:
                        IncludeAllModules.Checked = true;
                        break;
                    case IncludeExcludeModule.Include:
                        IncludeModules.Checked = true;
                        break;
                    // Any value other than IncludeAll or Include selects the exclude radio.
                    default:
                        ExcludeModules.Checked = true;
                        break;
                }
            });

        }

        private void LoadModuleNames(string selectedModuleNames)
        {
            var sic = SYMENIAPropertyPageBase<SYMENIASerializationPushPropertyPage>.GetSICConfiguration();
            // The stored list is split on ';' with empty entries dropped, so "A;;B" selects A and
            // B; stored names that match no configured module produce no item.
            var selected = new System.Collections.Generic.HashSet<string>(selectedModuleNames.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            ModuleList.Items.Clear();
            // The list is cleared first so reloading does not duplicate entries; items are sorted
            // by namespace.
            foreach (var m in sic.PPRootConfiguration.Modules.OrderBy(m => m.ModuleNamespace))
            {
                ModuleList.Items.Add(m.ModuleNamespace, selected.Contains(m.ModuleNamespace));
            }
        }

        protected override void UpdateControlState()
        {
            PushModules.Enabled = PushDuringBuild.Checked;
            WhatIfPush.Enabled = PushDuringBuild.Checked;
            EnvironmentName.Enabled = PushDuringBuild.Checked;
            // The module list depends only on the radio choice, while its group box follows the
            // push check box, so the whole group is still disabled when push is off.
            ModuleList.Enabled = !IncludeAllModules.Checked;
            SkipFilesystemValidation.Enabled = PushDuringBuild.Checked;
            PublishOnPush.Enabled = PushDuringBuild.Checked;

            // Choosing IncludeAll clears every tick; each untick raises ItemCheck, which rewrites
            // the stored names.
            if (IncludeAllModules.Checked)
            {
                for (int i = 0; i != ModuleList.Items.Count; i++)
                {
                    ModuleList.SetItemCheckState(i, CheckState.Unchecked);
                }
            }
        }

        private void PushDuringBuild_CheckedChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            UpdateControlState();
            SettingsPage.SERPushDuringBuild = PushDuringBuild.Checked;
        }

        private void IncludeExclude_CheckedChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            UpdateControlState();
            // Reads the current radio state rather than the sender, so the result is the same
            // whichever radio raised the event. IncludeAll also empties the stored module list;
            // Include and Exclude keep it.
            if (IncludeAllModules.Checked)
            {
                SettingsPage.SERPushItemsIncludeExcludeModules = IncludeExcludeModule.IncludeAll;
                SettingsPage.SERPushSelectedModuleNames = string.Empty;
            }
            else if (IncludeModules.Checked)
            {
                SettingsPage.SERPushItemsIncludeExcludeModules = IncludeExcludeModule.Include;
            }
            else
            {
                SettingsPage.SERPushItemsIncludeExcludeModules = IncludeExcludeModule.Exclude;
            }
        }

        private void ModuleList_SelectedIndexChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SettingsPage.SERPushSelectedModuleNames =
                string.Join(";", ModuleList.CheckedItems.Cast<object>().Select(m => m.ToString()));
        }

        private void ModuleList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SettingsPage.SERPushSelectedModuleNames = CheckedNamesAfter(ModuleList, e);
        }

        private void WhatIfPush_CheckedChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SettingsPage.SERPushDoWhatIf = WhatIfPush.Checked;
        }

        private void SkipFilesystemValidation_CheckedChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SettingsPage.SERPushSkipFileSystemValidation = SkipFilesystemValidation.Checked;
        }

        private void EnvironmentName_TextChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SettingsPage.SERPushEnvironmentName = EnvironmentName.Text;
        }

        private void PublishOnPush_CheckedChanged(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            SettingsPage.SERPublishOnPush = PublishOnPush.Checked;
        }

    }
}
