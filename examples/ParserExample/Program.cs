/*
 * Parses a folder's sitecore.json with a cache that reads each file straight from disk, then
 * writes one block per module: its namespace, schema, path, description, references and tags.
 */
using System;
using System.IO;
using SYMENIA.PermissiveParser;
using SYMENIA.PermissiveParser.Contracts;
using SYMENIA.PermissiveParser.Models;

namespace ParserExample
{
    /// <summary>
    /// Prints the modules that the sitecore.json in the given folder (default: the current one) points to.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Caches nothing: each request reads the file afresh and hands the text straight to the
        /// parser, so removal has nothing to drop.
        /// </summary>
        private class FileReadingCache : ISVSStructureFileCache
        {
            public void CacheFileAndParse(string filePath, Action<string> fileParser) => fileParser(File.ReadAllText(filePath));

            public void RemoveFileFromCache(string filePath) { }
        }

        static void Main(string[] args)
        {
            var parser = new SYMENIAConfigurationParser<RootConfig, ModuleConfig>(new FileReadingCache());
            // A relative argument is made absolute against the current directory before parsing.
            parser.Initialize(Path.GetFullPath(args.Length > 0 ? args[0] : "."));

            foreach (var module in parser.RootConfiguration.Modules)
            {
                // Looks up the parsed module file by the path the root configuration recorded for
                // it.
                IParsedInfo info = parser.GetParsedObjectForFile(module.ParsedFilePath);
                Console.WriteLine($"{module.ModuleNamespace} ({info.Schema}) {module.ParsedFilePath}");
                Console.WriteLine($"  description: {info.Description}");
                Console.WriteLine($"  references:  {string.Join(", ", module.References)}");
                Console.WriteLine($"  tags:        {string.Join(", ", module.Tags)}");
            }
        }
    }
}
