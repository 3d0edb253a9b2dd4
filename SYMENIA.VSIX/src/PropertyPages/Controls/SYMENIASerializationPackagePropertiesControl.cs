/*
 * Property page control that mirrors a settings page. ReloadProperties copies the stored values
 * into the controls, and each control's change handler writes its new value straight back to
 * SettingsPage. Selected modules are stored as one semicolon-separated string of module
 * namespaces, and the three radio buttons map to the IncludeExcludeModule values.
 * UpdateControlState keeps enabled states in step with the checkboxes and clears all module checks
 * when Include All is chosen.
 */
using Microsoft.VisualStudio.Shell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SYMENIA.VSIX.PropertyPages.Controls
{
    internal partial class SYMENIASerializationPackagePropertiesControl : SYMENIAPropertyPageBase<SYMENIASerializationPackagePropertyPage>
    {
        public SYMENIASerializationPackagePropertiesControl(SYMENIASerializationPackagePropertyPage settingsPage)
        {
            InitializeComponent();

            SettingsPage = settingsPage;
            // ItemCheck is hooked here rather than in the designer code.
            ModuleList.ItemCheck += ModuleList_ItemCheck;
        }

        internal void ReloadProperties()
        {
            PagePropertyLoadWrapper(() =>
            {
                BuildPackage.Checked = SettingsPage.SERBuildPackage;
                PackageName.Text = SettingsPage.SERPackageName;
                OutputPath.Text = SettingsPage.OutputPath;
                // Modules are loaded before the radio buttons are set, so if setting Include All
                // raises its CheckedChanged handler, the freshly loaded checks get cleared.
                LoadModuleNames(SettingsPage.SERPackageSelectedModuleNames);

                // Any value other than IncludeAll or Include selects Exclude.
                if (SettingsPage.SERPackageIncludeExcludeModules == Project.IncludeExcludeModule.IncludeAll)
                {
                    IncludeAllModules.Checked = true;
                }
                else if (SettingsPage.SERPackageIncludeExcludeModules == Project.IncludeExcludeModule.Include)
                {
                    IncludeModules.Checked = true;
                }
                else
                {
                    ExcludeModules.Checked = true;
                }
            });
        }

        private void LoadModuleNames(string selectedModuleNames)
        {
            var config = GetSICConfiguration();
            // Example: "A;;B" becomes {A, B}, since empty entries are dropped. Modules are listed
            // sorted by namespace and checked only when named in that set.
            var selectedModules = new HashSet<string>(selectedModuleNames.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));

            ModuleList.Items.Clear();
            foreach (var m in config.PPRootConfiguration.Modules.OrderBy(m => m.ModuleNamespace))
            {
                ModuleList.Items.Add(m.ModuleNamespace, selectedModules.Contains(m.ModuleNamespace));
            }
        }

        protected override void UpdateControlState()
        {
            // OutputPath stays enabled whatever BuildPackage is.
            PackageModules.Enabled = BuildPackage.Checked;
            PackageName.Enabled = BuildPackage.Checked;

            ModuleList.Enabled = !IncludeAllModules.Checked;

            if (IncludeAllModules.Checked)
            {
                // Each item whose state changes raises ItemCheck, which rewrites the saved module
                // list.
                for (int i = 0; i != ModuleList.Items.Count; i++)
                {
                    ModuleList.SetItemCheckState(i, CheckState.Unchecked);
                }
            }
        }

        private void BuildPackage_CheckedChanged(object sender, System.EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(BuildPackage_CheckedChanged));

            UpdateControlState();
            SettingsPage.SERBuildPackage = BuildPackage.Checked;
        }

        private void ModuleList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(ModuleList_SelectedIndexChanged));
            // Rebuilds the saved list from CheckedItems, joining names with semicolons, e.g.
            // "A;B".
            SettingsPage.SERPackageSelectedModuleNames = string.Join(";", this.ModuleList.CheckedItems.Cast<object>().Select(m => m.ToString()));
        }

        private void ModuleList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(ModuleList_ItemCheck));
            // ItemCheck fires before the item's state changes, so CheckedItems still shows the old
            // state; CheckedNamesAfter is given the event args instead.
            SettingsPage.SERPackageSelectedModuleNames = CheckedNamesAfter(ModuleList, e);
        }

        private void IncludeExclude_CheckedChanged(object sender, System.EventArgs e)
        {
            // All three radio buttons share this handler, and it runs for the button being
            // unchecked as well as the one being checked. Each run stores whichever option is
            // checked at that moment.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(IncludeExclude_CheckedChanged));
            UpdateControlState();

            if (IncludeAllModules.Checked)
            {
                SettingsPage.SERPackageIncludeExcludeModules = Project.IncludeExcludeModule.IncludeAll;
            }
            else if (IncludeModules.Checked)
            {
                SettingsPage.SERPackageIncludeExcludeModules = Project.IncludeExcludeModule.Include;
            }
            else
            {
                SettingsPage.SERPackageIncludeExcludeModules = Project.IncludeExcludeModule.Exclude;
            }
        }

        private void PackageName_TextChanged(object sender, System.EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(PackageName_TextChanged));

            SettingsPage.SERPackageName = PackageName.Text;
        }

        private void OutputPath_TextChanged(object sender, System.EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(OutputPath_TextChanged));

            SettingsPage.OutputPath = OutputPath.Text;
        }
    }
}
