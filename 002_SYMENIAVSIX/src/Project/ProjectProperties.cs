using VSLangProj;

namespace SYMENIA.VSIX.Project
{
    public static class ProjectProperties
    {
        #region Serialization Properties
        /// <summary>
        /// MSBuild property names read from and written to the project file. The constant names do
        /// not always match their values; for example, SERSelectedPushModules maps to
        /// "SERPushSelectedModules".
        /// </summary>
        public const string SERPushDuringBuild = "SERPushDuringBuild";
        public const string SERPushEnvironment = "SERPushEnvironment";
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
    }
}
