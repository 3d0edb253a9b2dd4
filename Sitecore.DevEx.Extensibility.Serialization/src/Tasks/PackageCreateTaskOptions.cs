/*
 * Holds the settings for creating an item package, and ValidateOptions checks them before use. It
 * requires Config and Output, adds the .itempackage extension to Output when it is missing, and
 * then rejects an output file that already exists unless Overwrite is set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using Sitecore.DevEx.Client.Tasks;

namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
    public class PackageCreateTaskOptions : TaskOptionsExpressionsBase
    {
        internal const string Extension = ".itempackage";

        public string Config { get; set; }

        public string Output { get; set; }

        [ExcludeFromCodeCoverage]
        public bool Overwrite { get; set; }

        [ExcludeFromCodeCoverage]
        public CancellationToken CancellationToken { get; set; }

        public override void ValidateOptions()
        {
            Require(nameof(Config));
            Require(nameof(Output));

            // The check ignores case, so "out.ITEMPACKAGE" is left as it is, while "out.zip"
            // becomes "out.zip.itempackage".
            if (!Output.EndsWith(Extension, StringComparison.OrdinalIgnoreCase))
            {
                Output += Extension;
            }

            // This runs after the extension is added, so it tests the final path that will be
            // written.
            if (File.Exists(Output) && !Overwrite)
            {
                throw new TaskValidationException($"The output path {Output} already existed, but Overwrite was false.");
            }
        }
    }
}
