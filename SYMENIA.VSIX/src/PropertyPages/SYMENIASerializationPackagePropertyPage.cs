/*
 * Shows and stores whether the build produces a serialized items package, along with its name,
 * output path, module names and include or exclude mode. BindProperties loads each project
 * property into its field, with defaults for missing values, and reloads the control. ApplyChanges
 * saves every field back as a string and clears IsDirty.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using SYMENIA.VSIX.Project;
using SYMENIA.VSIX.PropertyPages.Controls;

namespace SYMENIA.VSIX.PropertyPages
{
    /// <summary>
    /// Building an item package during the build: its name, output path and which modules it holds.
    /// </summary>
    [ComVisible(true)]
    [Guid("A9B6AE4B-4A1B-40C9-81C1-567B70202619")]
    public class SYMENIASerializationPackagePropertyPage : SettingsPageBase
    {
        private bool _buildPackage;
        private string _packageName, _outputPath, _selectedModuleNames;
        /// <summary>
        /// The mode that decides how the selected module names are applied to the package.
        /// </summary>
        private IncludeExcludeModule _includeExcludeModules;

        public SYMENIASerializationPackagePropertyPage()
        {
            Name = "Serialized Items Package";
            SettingsControl = new SYMENIASerializationPackagePropertiesControl(this);
        }

        public bool SERBuildPackage { get => _buildPackage; set => Set(ref _buildPackage, value); }

        public string SERPackageName { get => _packageName; set => Set(ref _packageName, value); }

        public string OutputPath { get => _outputPath; set => Set(ref _outputPath, value); }

        public string SERPackageSelectedModuleNames { get => _selectedModuleNames; set => Set(ref _selectedModuleNames, value); }

        public IncludeExcludeModule SERPackageIncludeExcludeModules { get => _includeExcludeModules; set => Set(ref _includeExcludeModules, value); }

        protected override int ApplyChanges()
        {
            Save(ProjectProperties.SERBuildPackage, _buildPackage.ToString());
            Save(ProjectProperties.SERPackageName, _packageName);
            // Reads and writes the same OutputPath project property key.
            Save(ProjectProperties.OutputPath, _outputPath);
            Save(ProjectProperties.SERSelectedPackageModules, _selectedModuleNames);
            // Enum.ToString stores the member name, which Enum.TryParse in BindProperties reads
            // back.
            Save(ProjectProperties.SERIncludeExcludePackageModules, _includeExcludeModules.ToString());
            IsDirty = false;
            return VSConstants.S_OK;
        }

        protected override void BindProperties()
        {
            // A missing or invalid value leaves package building off.
            bool.TryParse(Load(ProjectProperties.SERBuildPackage), out _buildPackage);
            _packageName = Load(ProjectProperties.SERPackageName) ?? string.Empty;
            _outputPath = Load(ProjectProperties.OutputPath) ?? string.Empty;
            // An empty string stands for no selected modules.
            _selectedModuleNames = Load(ProjectProperties.SERSelectedPackageModules) ?? string.Empty;
            // A missing or unknown mode falls back to IncludeAll; for example, an empty property
            // fails TryParse and becomes IncludeAll.
            _includeExcludeModules = Enum.TryParse(Load(ProjectProperties.SERIncludeExcludePackageModules), out IncludeExcludeModule mode)
                ? mode : IncludeExcludeModule.IncludeAll;
            ((SYMENIASerializationPackagePropertiesControl)SettingsControl).ReloadProperties();
        }
    }
}
