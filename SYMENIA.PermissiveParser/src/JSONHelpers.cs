/*
 * Reduces a schema path to a bare name by dropping directories, the last extension and anything
 * after the first remaining dot.
 */
using System;
using System.IO;
using System.Linq;

namespace SYMENIA.PermissiveParser
{
    public static class JSONHelpers
    {
        public static string CleanupSchemaName(string schemaPath)
        {
            if (string.IsNullOrEmpty(schemaPath))
                return schemaPath;

            schemaPath = Path.GetFileNameWithoutExtension(schemaPath);

            if (schemaPath.Contains("."))
            {
                // For example, "schemas/module.schema.json" becomes "module.schema", then
                // "module".
                schemaPath = schemaPath.Substring(0, schemaPath.IndexOf('.'));
            }

            return schemaPath;
        }
    }
}
