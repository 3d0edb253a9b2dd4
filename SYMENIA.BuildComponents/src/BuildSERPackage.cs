/*
 * Builds a serialization package for the project as an MSBuild task. It resolves the
 * package-creation task from the shared service container and runs it through the base class's
 * ExecuteClientTask. Any exception becomes a logged error, with the stack trace at low importance,
 * and a false result. Module selection comes from the inherited SelectedModules and
 * IncludeExcludeModules properties.
 */
namespace SYMENIA.BuildComponents
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Build.Framework;
    using Microsoft.Extensions.DependencyInjection;
    using Sitecore.DevEx.Extensibility.Serialization.Tasks;
    using SYMENIA.BuildComponents.Project;

    public class BuildSERPackage : SitecoreSerializationCommandLineTaskBase
    {
        [Required]
        public string OutputPath { get; set; }

        [Required]
        public string ProjectName { get; set; }

        public override bool Execute()
        {
            PackageCreateTask serPackageTask = null;

            // An IncludeExcludeModules value that does not parse, null included, falls back to
            // IncludeAll; a numeric string such as "2" parses as Exclude.
            var includeExcludeModulesValue = IncludeExcludeModule.IncludeAll;

            if (!Enum.TryParse<IncludeExcludeModule>(IncludeExcludeModules, out includeExcludeModulesValue))
            {
                includeExcludeModulesValue = IncludeExcludeModule.IncludeAll;
            }

            // Empty entries are dropped, so "A;;B;" gives [A, B], and a null SelectedModules gives
            // an empty list.
            var moduleNames = new List<string>((SelectedModules?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>()));

            // Joined with no separator added: OutputPath "out\" and ProjectName "Site" give
            // "out\Site".
            var outputPath = OutputPath + ProjectName;

            try
            {
                ExecuteClientTask(
                () => { serPackageTask = Services.Container.GetService<PackageCreateTask>(); },
                async (sicRootPath, cancellationToken) =>
                {
                    // serPackageTask was set by the allocation callback, which ExecuteClientTask
                    // runs first. Only the list matching the selection is filled, and for
                    // IncludeAll both stay empty.
                    await serPackageTask.Execute(new PackageCreateTaskOptions()
                    {
                        CancellationToken = cancellationToken,
                        Config = sicRootPath,
                        Include = includeExcludeModulesValue == IncludeExcludeModule.Include ? moduleNames : new List<string>(),
                        Exclude = includeExcludeModulesValue == IncludeExcludeModule.Exclude ? moduleNames : new List<string>(),
                        Output = outputPath,
                        Overwrite = true
                    }).ConfigureAwait(false);
                });
            }
            catch (Exception ex)
            {
                Log.LogError($"Error Building Serialization Package {outputPath}: {ex.Message}");
                Log.LogMessage(MessageImportance.Low, ex.StackTrace);
                return false;
            }

            return true;
        }
    }
}
