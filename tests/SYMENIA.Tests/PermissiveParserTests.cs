/*
 * Tests the parser for Sitecore CLI configuration files. SYMENIAConfigurationParser, given a
 * project folder, finds module files through the globs in sitecore.json and keeps a parsed object
 * for each one. ModuleConfig.ParseJSON reads the known properties and passes over nested values.
 * FileReadingCache implements ISVSStructureFileCache by reading the file on each call and passing
 * its text to the parse callback, so the parser always sees what WriteProject wrote.
 */
using System;
using System.IO;
using System.Linq;
using SYMENIA.PermissiveParser;
using SYMENIA.PermissiveParser.Contracts;
using SYMENIA.PermissiveParser.Models;
using Xunit;

namespace SYMENIA.Tests
{
    public class PermissiveParserTests
    {
        private class FileReadingCache : ISVSStructureFileCache
        {
            /// <summary>
            /// Keeps nothing: every call reads the whole file and hands its text straight to the
            /// parser.
            /// </summary>
            public void CacheFileAndParse(string filePath, Action<string> fileParser) => fileParser(File.ReadAllText(filePath));

            /// <summary>
            /// Nothing is kept, so nothing needs removing.
            /// </summary>
            public void RemoveFileFromCache(string filePath) { }
        }

        private static string WriteProject(string moduleA, string moduleB)
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(root, "src", "Feature"));
            File.WriteAllText(Path.Combine(root, "sitecore.json"), "{ \"$schema\": \"./.sitecore/schemas/RootConfigurationFile.schema.json\", \"modules\": [ \"src/*/*.module.json\" ], \"plugins\": [] }");
            File.WriteAllText(Path.Combine(root, "src", "Feature", "a.module.json"), moduleA);
            File.WriteAllText(Path.Combine(root, "src", "Feature", "b.module.json"), moduleB);
            return root;
        }

        private static SYMENIAConfigurationParser<RootConfig, ModuleConfig> Parse(string root)
        {
            var parser = new SYMENIAConfigurationParser<RootConfig, ModuleConfig>(new FileReadingCache());
            // The assertions read results only after Initialize has parsed the root and its
            // modules.
            parser.Initialize(root);
            return parser;
        }

        [Fact]
        public void FindsAndParsesModulesFromRootGlobs()
        {
            // Module A sets every known property plus $schema; B sets only its namespace.
            string root = WriteProject(
                "{ \"$schema\": \"../../.sitecore/schemas/ModuleFile.schema.json\", \"namespace\": \"Feature.A\", \"description\": \"First\", \"references\": [ \"Foundation.*\" ], \"tags\": [ \"z\", \"a\" ] }",
                "{ \"namespace\": \"Feature.B\" }");

            var parser = Parse(root);

            Assert.Equal(new[] { "src/*/*.module.json" }, parser.RootConfiguration.ModuleConfigurationGlobs);
            // Sorted before comparing, since the test does not rely on the order in which modules
            // are found.
            Assert.Equal(new[] { "Feature.A", "Feature.B" }, parser.RootConfiguration.Modules.Select(m => m.ModuleNamespace).OrderBy(n => n));
            var a = parser.GetParsedObjectForFile(Path.Combine(root, "src", "Feature", "a.module.json"));
            var module = Assert.IsType<ModuleConfig>(a);
            Assert.Equal("First", a.Description);
            // B has no $schema yet also reports "ModuleFile" below, so Schema follows the kind of
            // file rather than the $schema text.
            Assert.Equal("ModuleFile", a.Schema);
            Assert.Equal(new[] { "Foundation.*" }, module.References);
            // Tags are written as z, a and read back sorted as a, z.
            Assert.Equal(new[] { "a", "z" }, module.Tags);
            Assert.Equal("ModuleFile", parser.GetParsedObjectForFile(Path.Combine(root, "src", "Feature", "b.module.json")).Schema);
            // The root file sitecore.json gives null here, unlike the module files.
            Assert.Null(parser.GetParsedObjectForFile(Path.Combine(root, "sitecore.json")));
        }

        [Theory]
        // An object-valued known property keeps the properties after it.
        [InlineData("{ \"description\": { \"en\": \"Text\" }, \"namespace\": \"Feature.A\", \"tags\": [ \"t\" ] }", new[] { "t" }, new string[0])]
        // Object and array elements are passed over without stopping the parse.
        [InlineData("{ \"references\": [ { \"name\": \"x\" }, \"Foundation.A\", [ 1 ] ], \"namespace\": \"Feature.A\", \"tags\": [ { }, \"t\" ] }", new[] { "t" }, new[] { "Foundation.A" })]
        public void NestedValuesDoNotStopTheParse(string contents, string[] tags, string[] references)
        {
            var module = new ModuleConfig();

            // Parses the text directly, with no file and no configuration parser.
            module.ParseJSON(contents);

            Assert.Equal("Feature.A", module.ModuleNamespace);
            Assert.Equal(tags, module.Tags);
            // In the first case References is an empty array rather than null, since an assertion
            // against an empty array fails on null.
            Assert.Equal(references, module.References);
        }
    }
}
