/*
 * Tests the itemres commands of the resource package plugin, run in-process on projects that list
 * only that plugin. Helpers write small YAML items with fixed IDs. Read opens a written .dat file
 * as a zip, parses every entry with the YAML formatter and sorts the items by path. Titles
 * flattens those items into one string, so each test compares database, path, title and version
 * text in a single assertion. The cases cover packaging from module files, converting a folder of
 * yml files, how the output name is formed, and empty or missing input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting.Yaml;
using Sitecore.DevEx.Serialization.Models;
using Xunit;

namespace Sitecore.DevEx.Client.Cli.Tests
{
    /// <summary>
    /// The itemres plugin, packed from its build into the local feed, run through the program's start.
    /// </summary>
    public class ResourcePackageTests
    {
        /// <summary>
        /// Fixed IDs let assertions name items and fields. Excluded is the field that the module
        /// file excludes, and Title is the field that Titles reads.
        /// </summary>
        private const string Home = "11111111-1111-1111-1111-111111111111", About = "33333333-3333-3333-3333-333333333333", Apps = "44444444-4444-4444-4444-444444444444";
        private const string Excluded = "aaaaaaaa-0000-0000-0000-000000000001", Title = "bbbbbbbb-0000-0000-0000-000000000002";

        /// <summary>
        /// A project listing only the plugin, with module files under src/.
        /// </summary>
        private static string Project()
        {
            var dir = CliRun.Project("Sitecore.DevEx.Extensibility.ResourcePackage@1.0.0");
            // The file is rewritten to add the modules glob, so module files placed in src/ are
            // found.
            File.WriteAllText(Path.Combine(dir, "sitecore.json"), @"{ ""modules"": [""src/*.module.json""], ""plugins"": [""Sitecore.DevEx.Extensibility.ResourcePackage@1.0.0""], ""settings"": { ""telemetryEnabled"": false } }");
            Directory.CreateDirectory(Path.Combine(dir, "src"));
            return dir;
        }

        private static void Item(string file, string id, string path, string db, string title)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Each item gets two shared fields, Excluded and Title, and one English version whose
            // only field holds "text of" followed by the title.
            File.WriteAllText(file, $@"---
ID: ""{id}""
Parent: ""00000000-0000-0000-0000-000000000001""
Template: ""22222222-2222-2222-2222-222222222222""
Path: {path}
DB: {db}
SharedFields:
- ID: ""{Excluded}""
  Hint: __Revision
  Value: r1
- ID: ""{Title}""
  Hint: Title
  Value: {title}
Languages:
- Language: en
  Versions:
  - Version: 1
    Fields:
    - ID: ""cccccccc-0000-0000-0000-000000000003""
      Value: text of {title}
");
        }

        /// <summary>
        /// Home with its child About in master, Apps in core, below the folder.
        /// </summary>
        private static void Items(string folder)
        {
            Item(Path.Combine(folder, "content", "Home.yml"), Home, "/sitecore/content/Home", "master", "Welcome");
            Item(Path.Combine(folder, "content", "Home", "About.yml"), About, "/sitecore/content/Home/About", "master", "About us");
            // There are two master items and one core item, so packaging has to split them by
            // database.
            Item(Path.Combine(folder, "apps", "Apps.yml"), Apps, "/sitecore/client/Apps", "core", "Apps");
        }

        private static List<IItemData> Read(string file)
        {
            using var zip = ZipFile.OpenRead(file);
            // Each entry is parsed and blocked on with Result. Sorting by path puts Home before
            // Home/About.
            return zip.Entries.Select(e => (IItemData)new YamlSerializationFormatter().ReadSerializedItem(e.Open(), e.FullName).Result).OrderBy(i => i.Path.ToPathString()).ToList();
        }

        private static string Titles(string file) =>
            string.Join("; ", Read(file).Select(i => $"{i.Db} {i.Path.ToPathString()} {i.SharedFields.Single(f => f.FieldId == Guid.Parse(Title)).Value} {i.Versions.Single().Fields.Single().Value}"));

        [Fact]
        public void Create_WritesOnePackagePerDatabase_WithoutTheExcludedFields()
        {
            var dir = Project();
            File.WriteAllText(Path.Combine(dir, "src", "site.module.json"), $@"{{ ""namespace"": ""Site"", ""items"": {{
  ""includes"": [ {{ ""name"": ""content"", ""path"": ""/sitecore/content/Home"", ""database"": ""master"" }}, {{ ""name"": ""apps"", ""path"": ""/sitecore/client/Apps"", ""database"": ""core"" }} ],
  ""excludedFields"": [ {{ ""fieldId"": ""{Excluded}"", ""description"": ""revision"" }} ] }} }}");
            Items(Path.Combine(dir, "src", "serialization"));

            // -o out yields one file per database, named items.<db>.out.dat, in the project
            // folder.
            var (exitCode, output) = CliRun.Run(dir, "itemres", "create", "-o", "out");

            Assert.Equal(0, exitCode);
            Assert.Contains("Created resource package items.core.out.dat of CORE database", output);
            Assert.Equal(new[] { "items.core.out.dat", "items.master.out.dat" }, Directory.GetFiles(dir, "*.dat").Select(Path.GetFileName).OrderBy(f => f));
            Assert.Equal("master /sitecore/content/Home Welcome text of Welcome; master /sitecore/content/Home/About About us text of About us", Titles(Path.Combine(dir, "items.master.out.dat")));
            Assert.Equal("core /sitecore/client/Apps Apps text of Apps", Titles(Path.Combine(dir, "items.core.out.dat")));
            // The excluded field is gone from every master item; only Title is left.
            Assert.All(Read(Path.Combine(dir, "items.master.out.dat")), i => Assert.Equal(new[] { Guid.Parse(Title) }, i.SharedFields.Select(f => f.FieldId)));
        }

        [Fact]
        public void Unicorn_ConvertsTheYmlFilesIntoOnePackagePerDatabase()
        {
            var dir = Project();
            // There is no module file here; the unicorn subcommand reads the yml folder given with
            // -p.
            Items(Path.Combine(dir, "unicorn"));

            var (exitCode, _) = CliRun.Run(dir, "itemres", "unicorn", "-p", "unicorn", "-o", "out");

            Assert.Equal(0, exitCode);
            Assert.Equal("master /sitecore/content/Home Welcome text of Welcome; master /sitecore/content/Home/About About us text of About us", Titles(Path.Combine(dir, "items.master.out.dat")));
            Assert.Equal("core /sitecore/client/Apps Apps text of Apps", Titles(Path.Combine(dir, "items.core.out.dat")));
            // With no module's excludedFields applied, both shared fields survive the conversion.
            Assert.Equal(2, Read(Path.Combine(dir, "items.core.out.dat")).Single().SharedFields.Count());
        }

        [Theory]
        [InlineData("out", "items.core.out.dat")]
        [InlineData("out.dat", "items.core.out.dat")]
        [InlineData("pkg/out", "pkg/items.core.out.dat")]
        public void Output_TheDatabaseGoesBeforeTheNameGiven(string output, string expected)
        {
            var dir = Project();
            Item(Path.Combine(dir, "unicorn", "Apps.yml"), Apps, "/sitecore/client/Apps", "core", "Apps");

            Assert.Equal(0, CliRun.Run(dir, "itemres", "unicorn", "-p", "unicorn", "-o", output).ExitCode);

            Assert.Single(Read(Path.Combine(dir, expected)));
        }

        [Fact]
        public void EmptyOrMissingInputFolder_WritesNoItems()
        {
            var dir = Project();
            Directory.CreateDirectory(Path.Combine(dir, "empty"));
            File.WriteAllText(Path.Combine(dir, "src", "site.module.json"), @"{ ""namespace"": ""Site"", ""items"": { ""includes"": [ { ""name"": ""apps"", ""path"": ""/sitecore/client/Apps"", ""database"": ""core"" } ] } }");

            // An empty input folder succeeds.
            Assert.Equal(0, CliRun.Run(dir, "itemres", "unicorn", "-p", "empty", "-o", "out").ExitCode);
            var (exitCode, output) = CliRun.Run(dir, "itemres", "unicorn", "-p", "missing", "-o", "out");
            Assert.Equal(0, exitCode);
            // A missing folder is reported, but the run still exits with 0, and neither run has
            // written a .dat file.
            Assert.Contains("Error while getting any yml serialization from missing", output);
            Assert.Empty(Directory.GetFiles(dir, "*.dat"));

            // create with a core include but no serialized items still writes a core package, and
            // that package has no entries.
            Assert.Equal(0, CliRun.Run(dir, "itemres", "create", "-o", "out").ExitCode);
            Assert.Empty(Read(Path.Combine(dir, "items.core.out.dat")));
        }
    }
}
