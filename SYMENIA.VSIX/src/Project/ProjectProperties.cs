/*
 * Names of MSBuild project properties for push, package, output and publish settings, kept as
 * constants so every reader and writer uses the same spelling.
 */
using VSLangProj;

namespace SYMENIA.VSIX.Project
{
    public static class ProjectProperties
    {
        #region Serialization Properties
        public const string SERPushDuringBuild = "SERPushDuringBuild";
        public const string SERPushEnvironment = "SERPushEnvironment";
        /// <summary>
        /// The string value, not the field name, is the property name stored in the project. Here,
        /// and for the following push and package constants, the value uses a different word order
        /// than the field, such as SERPushSelectedModules.
        /// </summary>
        public const string SERSelectedPushModules = "SERPushSelectedModules";
        public const string SERIncludeExcludePushModules = "SERPushIncludeExcludeModules";
        public const string SERWhatIfPush = "SERPushWhatIf";
        public const string SERSkipFilesystemValidation = "SERPushSkipFileSystemValidation";

        public const string SERBuildPackage = "SERBuildPackage";
        public const string SERSelectedPackageModules = "SERPackageSelectedModules";
        public const string SERIncludeExcludePackageModules = "SERPackageIncludeExcludeModules";
        public const string SERPackageName = "SERPackageName";
        
        #endregion Serialization Properties

        public const string OutputPath = "OutputPath";
        public const string SERPublishOnPush = "SERPublishOnPush";

        #region Publishing Properties
        /// <summary>
        /// Publishing after the build (the .targets' PublishItems target). Related and sub-items have no
        /// parameter on the PublishItems task.
        /// </summary>
        public const string PublishItems = "PublishItems";
        /// <summary>
        /// These PublishItems-prefixed properties supply the parameters of the publish step that
        /// the PublishItems property switches on.
        /// </summary>
        public const string PublishItemsEnvironment = "PublishItemsEnvironment";
        public const string PublishItemsRepublish = "PublishItemsRepublish";
        public const string PublishItemsRelated = "PublishItemsRelated";
        public const string PublishItemsSubItems = "PublishItemsSubItems";
        public const string PublishItemsTargets = "PublishItemsTargets";
        public const string PublishItemsLanguages = "PublishItemsLanguages";
        public const string PublishItemsPaths = "PublishItemsPaths";
        #endregion Publishing Properties
    }
}
