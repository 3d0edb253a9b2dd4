using System;
using System.Collections.Generic;
using SYMENIA.PermissiveParser.Contracts;

namespace SYMENIA.PermissiveParser.Models
{
    /// <summary>
    /// Equality compares only the namespace, so two files that declare the same namespace count as
    /// equal.
    /// </summary>
    public class ModuleConfig : ParsedSICConfigurationFileBase, IEquatable<ModuleConfig>, IParsedInfo
    {
        public string ModuleNamespace { get; set; }

        public string SchemaPath { get; set; }

        public string Description { get; set; }

        string IParsedInfo.Path => this.ParsedFilePath;

        string IParsedInfo.Description => this.Description;

        /// <summary>
        /// CleanupSchemaName only returns null for null input, but ParseJSON always fills
        /// SchemaPath, so after parsing the fallback text shows only if SchemaPath is set to null
        /// afterwards.
        /// </summary>
        string IParsedInfo.Schema => (JSONHelpers.CleanupSchemaName(this.SchemaPath) ?? "*Unknown*");

        public bool Equals(ModuleConfig other)
        {
            return other != null && other.ModuleNamespace == this.ModuleNamespace;
        }

        public override void ParseJSON(string fileContents)
        {
            // Collected locally and assigned only after parsing, so a reparse replaces the old
            // lists rather than appending to them.
            List<string> references = new List<string>();
            List<string> tags = new List<string>();

            PermissiveJSONParser.ProcessContents(fileContents, config =>
            {
                // Note: Namespace is REQUIRED by the SIC, so we don't need to provide a default value if it's
                // not defined.
                config
                    .ProcessProperty("$schema", o => this.SchemaPath = o.ToString())
                    .ProcessProperty("description", o => this.Description = o?.ToString())
                    .ProcessProperty("namespace", o => this.ModuleNamespace = o.ToString())
                    .ProcessArrayElements("references", configReferences =>
                    {
                        // All of our references are defined with a single value, so process that value
                        // and add it to the reference list when done.
                        configReferences.ProcessValue(o => references.Add(o.ToString()));
                    })
                    .ProcessArrayElements("tags", configTags =>
                    {
                        configTags.ProcessValue(obj => tags.Add(obj.ToString()));
                    });
            });

            // Also covers a file that failed to parse, since the parser swallows errors and leaves
            // SchemaPath as it was.
            if (String.IsNullOrEmpty(this.SchemaPath))
            {
                // Note: In some cases, the schema is blank. Assume this is a "ModuleFile", so it
                // Maps to the SIC Module.
                this.SchemaPath = "ModuleFile";
            }

            this.References = references;
            // Tags are stored sorted ordinally by the default comparer, whatever order the file
            // lists them in.
            tags.Sort();
            this.Tags = tags;
        }

        public IList<string> References { get; set; } = new List<string>();

        public IList<string> Tags { get; set; } = new List<string>();
    }
}
