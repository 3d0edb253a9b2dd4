/*
 * Limits a project to the single platform "Any CPU" and builds configuration conditions from the
 * configuration name alone. When a configuration is cloned, the base class copies it first. This
 * class then finds the property groups whose condition matches the new configuration and sets
 * their OutputPath, or adds one if none has it.
 */
using Microsoft;
using Microsoft.Build.Construction;
using Microsoft.Build.Evaluation;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Project;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SYMENIA.VSIX
{
    [ComVisible(true)]
    public class SYMENIAConfigProvider : ConfigProvider
    {
        public SYMENIAConfigProvider(ProjectNode manager)
            : base(manager)
        {
        }

        /// <summary>
        /// Whatever celt is, only the first slot is written: "Any CPU" goes into names and a count
        /// of 1 into actual. Either array may be null, so a caller can ask for just the count.
        /// </summary>
        public override int GetPlatformNames(uint celt, string[] names, uint[] actual)
        {
            if (names != null)
            {
                names[0] = "Any CPU";
            }

            if (actual != null)
            {
                actual[0] = 1;
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Reports the same single platform as GetPlatformNames, so the supported list and the
        /// current list always agree.
        /// </summary>
        public override int GetSupportedPlatformNames(uint celt, string[] names, uint[] actual)
        {
            if (names != null)
            {
                names[0] = "Any CPU";
            }

            if (actual != null)
            {
                actual[0] = 1;
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// platformName is ignored. For example, ("Debug", "x86") gives " '$(Configuration)' ==
        /// 'Debug' ", the same condition as for any other platform. The spaces around it are why
        /// the matching below trims both sides.
        /// </summary>
        public override string GetConfigurationPlatformCondition(string configurationName, string platformName)
        {
            return " '$(Configuration)' == '" + configurationName + "' ";
        }

        protected override int CloneConfiguration(Microsoft.Build.Evaluation.Project project, string existingConfigurationName, string newConfigurationName)
        {
            Assumes.NotNull(project);

            // If the base copy fails, E_FAIL is returned without touching OutputPath.
            if (base.CloneConfiguration(project, existingConfigurationName, newConfigurationName) == VSConstants.S_OK)
            {
                string newConfCondition = GetConfigurationCondition(newConfigurationName);
                // The code below uses platforms[0], so this array must hold at least one entry.
                string[] platforms = GetPlatformsFromProject();

                // According to the name we have to find out the right configuration to set the output path for.
                ProjectPropertyGroupElement newConfig = null;
                var hasOutputPath = false;

                // Groups with no condition are skipped. If several groups match, every OutputPath
                // found is overwritten, and newConfig ends up as the last matching group.
                foreach (var config in project.Xml.PropertyGroups.ToArray())
                {
                    // The match ignores case and outer spaces, so " '$(Configuration)' ==
                    // 'Release' " matches "'$(configuration)' == 'release'".
                    if (!string.IsNullOrEmpty(config.Condition) && string.Equals(config.Condition.Trim(), newConfCondition.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        newConfig = config;
                        foreach (ProjectPropertyElement property in config.Properties)
                        {
                            if (property.Name == "OutputPath")
                            {
                                hasOutputPath = true;
                                property.Value = GetDefaultOutputPath(newConfigurationName, platforms[0]);
                            }
                        }
                    }
                }

                // OutputPath is added only when no matching group had one. If no group matched at
                // all, nothing is added and S_OK is still returned.
                if (!hasOutputPath && newConfig != null)
                {
                    newConfig.AddProperty("OutputPath", GetDefaultOutputPath(newConfigurationName, platforms[0]));
                }
            }
            else
            {
                return VSConstants.E_FAIL;
            }

            return VSConstants.S_OK;
        }

    }
}
