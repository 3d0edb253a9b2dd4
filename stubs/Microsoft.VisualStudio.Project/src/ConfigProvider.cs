// Stand-in for MPF for Projects' ConfigProvider: only the members the extension's configuration provider calls.
using System;
using System.Linq;
using MSBuildProject = Microsoft.Build.Evaluation.Project;

namespace Microsoft.VisualStudio.Project
{
    public class ConfigProvider
    {
        public ConfigProvider(ProjectNode manager)
        {
            ProjectMgr = manager;
        }

        protected ProjectNode ProjectMgr { get; }

        public virtual int GetPlatformNames(uint celt, string[] names, uint[] actual) => GetSupportedPlatformNames(celt, names, actual);

        public virtual int GetSupportedPlatformNames(uint celt, string[] names, uint[] actual)
        {
            var platforms = GetPlatformsFromProject();
            for (var i = 0; names != null && i < Math.Min(celt, platforms.Length); i++)
            {
                names[i] = platforms[i];
            }
            if (actual != null)
            {
                actual[0] = (uint)platforms.Length;
            }
            return VSConstants.S_OK;
        }

        public virtual string GetConfigurationPlatformCondition(string configurationName, string platformName)
            => $" '$(Configuration)|$(Platform)' == '{configurationName}|{platformName}' ";

        /// <summary>
        /// Adds a property group for the new configuration holding the properties of the existing one.
        /// </summary>
        protected virtual int CloneConfiguration(MSBuildProject project, string existingConfigurationName, string newConfigurationName)
        {
            var existing = GetConfigurationCondition(existingConfigurationName).Trim();
            var source = project.Xml.PropertyGroups.FirstOrDefault(g => string.Equals(g.Condition.Trim(), existing, StringComparison.OrdinalIgnoreCase));
            if (source == null)
            {
                return VSConstants.E_FAIL;
            }
            var group = project.Xml.AddPropertyGroup();
            group.Condition = GetConfigurationCondition(newConfigurationName);
            foreach (var property in source.Properties)
            {
                group.AddProperty(property.Name, property.Value);
            }
            return VSConstants.S_OK;
        }

        protected string GetConfigurationCondition(string configurationName) => $" '$(Configuration)' == '{configurationName}' ";

        protected string GetDefaultOutputPath(string configurationName, string platformName) => $"bin\\{configurationName}\\";

        protected string[] GetPlatformsFromProject()
        {
            var values = ProjectMgr.BuildProject?.ConditionedProperties.TryGetValue("Platform", out var platforms) == true ? platforms.ToArray() : new string[0];
            return values.Length > 0 ? values : new[] { "Any CPU" };
        }
    }
}
