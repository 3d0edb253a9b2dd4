/*
 * Holds the root file's schema path and the glob patterns naming module files, filled by the
 * permissive parser; the module list is assigned by callers.
 */
using System.Collections.Generic;

namespace SYMENIA.PermissiveParser.Models
{
    public class RootConfig : ParsedSICConfigurationFileBase
    {
        public IList<string> ModuleConfigurationGlobs { get; private set; }

        public string SchemaPath { get; set; }

        public IList<ModuleConfig> Modules { get; set; }

        public RootConfig() : base()
        {
            this.ModuleConfigurationGlobs = new List<string>();
            this.Modules = new List<ModuleConfig>();
        }

        public override void ParseJSON(string fileContents)
        {
            // Clearing first makes a repeated parse replace the globs instead of appending
            // duplicates; SchemaPath and Modules are not reset here.
            this.ModuleConfigurationGlobs.Clear();

            PermissiveJSONParser.ProcessContents(fileContents, config =>
            {
                config
                    .ProcessProperty("$schema", o => this.SchemaPath = o.ToString())
                    .ProcessArrayElements("modules", configModules =>
                    {
                        // Only plain values in the "modules" array become globs; object or array
                        // elements are skipped.
                        configModules.ProcessValue(o => this.ModuleConfigurationGlobs.Add(o.ToString()));
                    });
            });
        }
    }
}
