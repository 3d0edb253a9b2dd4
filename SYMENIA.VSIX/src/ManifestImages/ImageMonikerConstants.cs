using System;

namespace SYMENIA.VSIX.ManifestImages
{
    /// <summary>
    /// These values must stay in step with the VSCT symbols and the manifest, or the icon will not
    /// resolve.
    /// </summary>
    internal static class ImageMonikerConstants
    {
        /// <summary>
        /// Must match Id attributes in ct:Symbol element in VSCT files
        /// </summary>
        public const int SICDeployProject = 0;

        /// <summary>
        /// Icon guid needs to match Guid in VSIXManifest
        /// </summary>
        public static readonly Guid MonikerGuid = new Guid("{0ccad705-0163-4cb7-be88-5c374028ddc3}");
    }
}
