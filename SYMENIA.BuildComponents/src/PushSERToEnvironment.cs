/*
 * Pushes the project's serialized items to a named environment as an MSBuild task. It resolves the
 * sync task from the shared container and runs it through ExecuteClientTask with the push
 * direction. Any exception is reported as a logged error with a false result. Module selection,
 * what-if, validation skipping and publishing come from task properties.
 */
namespace SYMENIA.BuildComponents
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Build.Framework;
    using Microsoft.Extensions.DependencyInjection;
    using Sitecore.DevEx.Extensibility.Serialization.Tasks;
    using SYMENIA.BuildComponents.Project;

    public class PushSERToEnvironment : SitecoreSerializationCommandLineTaskBase
    {
        /// <summary>
        /// Used as the sync's environment name and in the error message.
        /// </summary>
        [Required]
        public string Environment { get; set; }

        /// <summary>
        /// WhatIf, SkipFileSystemValidation and PublishOnPush pass unchanged into the sync options.
        /// </summary>
        public bool WhatIf { get; set; }

        public bool SkipFileSystemValidation { get; set; }

        public bool PublishOnPush { get; set; }

        public override bool Execute()
        {
            SyncTask serSyncTask = null;

            var includeExcludeModulesValue = IncludeExcludeModule.IncludeAll;

            // A value that does not parse, null included, falls back to IncludeAll.
            if (!Enum.TryParse<IncludeExcludeModule>(IncludeExcludeModules, out includeExcludeModulesValue))
            {
                includeExcludeModulesValue = IncludeExcludeModule.IncludeAll;
            }

            var moduleNames = new List<string>((SelectedModules?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>()));

            try
            {
                ExecuteClientTask(
                () => { serSyncTask = Services.Container.GetService<SyncTask>(); },
                async (sicRootPath, cancellationToken) =>
                {
                    // serSyncTask was set by the allocation callback, which ExecuteClientTask runs
                    // before this one. For "Include" with "A;B", Include is [A, B] and Exclude is
                    // empty.
                    await serSyncTask.Execute(new SyncTaskOptions()
                    {
                        CancellationToken = cancellationToken,
                        Config = sicRootPath,
                        EnvironmentName = Environment,
                        Direction = Sitecore.DevEx.Configuration.Models.SyncDirection.Push,
                        Include = includeExcludeModulesValue == IncludeExcludeModule.Include ? moduleNames : new List<string>(),
                        Exclude = includeExcludeModulesValue == IncludeExcludeModule.Exclude ? moduleNames : new List<string>(),
                        SkipValidation = SkipFileSystemValidation,
                        Publish = PublishOnPush,
                        WhatIf = WhatIf
                    }).ConfigureAwait(false);
                });
            }
            catch (Exception ex)
            {
                Log.LogError($"Error Pushing Serialization to '{Environment}': {ex.Message}");
                Log.LogMessage(MessageImportance.Low, ex.StackTrace);
                return false;
            }

            return true;
        }
    }
}
