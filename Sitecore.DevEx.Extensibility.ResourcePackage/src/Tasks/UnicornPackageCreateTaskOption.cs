/*
 * Adds a list of Path values to the shared package options. Validate requires Config, Output and
 * Path, then appends the package extension to Output when it is missing.
 */
using System.Collections.Generic;

namespace Sitecore.DevEx.Extensibility.ResourcePackage.Tasks
{
    public class UnicornPackageCreateTaskOption : PackageCreateTaskOptionsBase
    {
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public List<string> Path { get; set; }
        public override void Validate()
        {
            Require("Config");
            Require("Output");
            Require("Path");
            // The check ignores case, so an Output already ending in the extension in any casing
            // is not extended twice.
            if (!Output.EndsWith(_extension, System.StringComparison.OrdinalIgnoreCase))
            {
                Output += _extension;
            }
        }
    }
}
