/*
 * Holds MSBuild project property names for the push and package settings as string constants. The
 * string values, not the constant names, are the property names, and they do not always mirror
 * each other; SERSelectedPushModules, for example, holds "SERPushSelectedModules".
 */
namespace SYMENIA.BuildComponents.Project
{
    public static class ProjectProperties
    {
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

        public const string OutputPath = "OutputPath";
        public const string SERPublishOnPush = "SERPublishOnPush";
    }
}
