/*
 * Holds and validates the settings for installing a package. A non-null Authority switches to
 * explicit credentials, which require Cm, Authority, ClientId and ClientSecret. Otherwise Config
 * is required and EnvironmentName defaults to "default". In both modes Package must be given, must
 * have the .itempackage extension and must exist on disk.
 */
using System;
using System.IO;
using System.Threading;
using Sitecore.DevEx.Client.Tasks;

namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
    public class PackageInstallTaskOptions : TaskOptionsExpressionsBase
    {
        public string Config { get; set; }

        public string Package { get; set; }

        public string EnvironmentName { get; set; }

        public bool WhatIf { get; set; }

        /// <summary>
        /// The Authority, Cm, ClientId and ClientSecret values are the ones the install task copies
        /// into the environment it builds for the explicit-credential path.
        /// </summary>
        public Uri Authority { get; set; }
        public Uri Cm { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string AuthParameters { get; set; }

        public bool Publish { get; set; }

        public CancellationToken CancellationToken { get; set; }

        public override void ValidateOptions()
        {
            if (Authority != null)
            {
                ValidateExplicitCredentials();
            }
            else
            {
                ValidateConfigCredentials();
            }

            Require(nameof(Package));

            // Reuses the extension constant from the create options and ignores case, so
            // "a.ITEMPACKAGE" passes and "a.zip" fails. A path with no extension gives an empty
            // string and fails as well.
            if (!PackageCreateTaskOptions.Extension.Equals(Path.GetExtension(Package), StringComparison.OrdinalIgnoreCase))
            {
                throw new TaskValidationException("You can only install .itempackage packages with this tool. Zip packages and update packages are not supported.");
            }

            // The extension is checked first, so a missing zip file reports the format error
            // rather than the missing file.
            if (!File.Exists(Package))
            {
                throw new TaskValidationException($"The package file '{Package}' did not exist.");
            }
        }

        private void ValidateConfigCredentials()
        {
            Require(nameof(Config));
            Default(nameof(EnvironmentName), "default");
        }

        private void ValidateExplicitCredentials()
        {
            Require(nameof(Cm));
            Require(nameof(Authority));
            Require(nameof(ClientId));
            Require(nameof(ClientSecret));
        }
    }
}
