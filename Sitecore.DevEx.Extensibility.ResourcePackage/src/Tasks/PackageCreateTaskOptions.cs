/*
 * Options for the config-driven create task, adding module include and exclude patterns; Validate
 * requires Config and Output, ensures the ".dat" extension, and rejects overlapping patterns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Sitecore.DevEx.Client.Tasks;

namespace Sitecore.DevEx.Extensibility.ResourcePackage.Tasks
{
     public class PackageCreateTaskOptions : PackageCreateTaskOptionsBase
    {
        [ExcludeFromCodeCoverage] public List<string> Exclude { get; set; }
        [ExcludeFromCodeCoverage] public List<string> Include { get; set; }

        public override void Validate()
        {
            Require(nameof(Config));
            Require(nameof(Output));

            // The comparison ignores case, so "out.DAT" is left as is while "out" becomes
            // "out.dat".
            if (!Output.EndsWith(_extension, StringComparison.OrdinalIgnoreCase))
                Output += _extension;

            // Overlap is checked by exact string equality, so patterns such as "Foo.*" and
            // "Foo.Bar" are not treated as conflicting.
            if (this.Include != null && this.Exclude != null && this.Include.Any() && this.Exclude.Any())
                if (this.Include.Intersect(this.Exclude).Any())
                    throw new TaskValidationException("The include and exclude options contain same modules at the same time");
        }
    }
}
