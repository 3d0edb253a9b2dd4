/*
 * Holds GUID strings as internal compile-time constants, so they can be used inside attribute
 * arguments. Also defines the include/exclude choice for the modules in push and package
 * operations.
 */
using System;


namespace SYMENIA.VSIX.Project
{
    static class GuidList
    {
        internal const string ConfigurationWindowString = "5a257919-e526-4f6a-ac53-0e755eec6842";
        internal const string SolutionMenuCommandSet = "727106ce-f68e-480d-90b6-ca9f04394a09";
        internal const string SyncWindowString = "f71e6457-d414-458e-b685-2e411dc87b0f";
        internal const string SitecoreModuleExplorerWindowString = "eed0cfb5-35c7-4542-bf70-e7cc39715c84";

        internal const string SitecoreRootEditorFactoryString = "3D9F6790-E167-497F-A378-4FD6EF672222";
        internal const string ModuleEditorFactoryString = "895D37EE-4651-4DAD-9E47-C502D2C8140A";
        internal const string EnvironmentEditorFactoryString = "51A12880-0B4E-4AE7-BA39-1285544C3106";
        internal const string IncludeEditorFactoryString = "70BA49AC-6AA5-494B-B69E-E22FBD32C950";
        internal const string RuleEditorFactoryString = "10BA7A63-0806-4C8B-A875-404ECBB4884B";
        internal const string ResourceEditorFactoryString = "C9A66520-1D0D-455B-9300-646262442C8E";
    }

    /// <summary>
    /// Enum used for handling include/exclude module options for push and package operations.
    /// </summary>
    public enum IncludeExcludeModule
    {
        /// <summary>
        /// The explicit values fix the numbers, so reordering members cannot change any integer
        /// that is stored or compared.
        /// </summary>
        IncludeAll = 0,
        Include = 1,
        Exclude = 2
    }
}
