using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Xunit;

namespace Sitecore.DevEx.Client.Cli.Tests
{
    /// <summary>
    /// A project with the serialization plugin: module Site (items under /sitecore/content/&lt;name&gt;,
    /// an excluded field, a rule and the roles "sitecore\&lt;name&gt; ...") referencing module Base.
    /// </summary>
    internal static class SerializationProject
    {
        /// <summary>
        /// This ID serves both as the template of every written item and as the parent ID of each
        /// tree's root.
        /// </summary>
        public const string ContentId = "e6b6c0f3-ed58-4c8d-aeb2-082f3d708227";
        /// <summary>
        /// Site's module excludes this field, so its value is kept only in the local files.
        /// </summary>
        public const string ExcludedField = "aaaaaaaa-0000-0000-0000-00000000000e";

        public static string Create(string name, string rules = "")
        {
            var dir = CliRun.Project("Sitecore.DevEx.Extensibility.Serialization@1.0.0");
            // This depends on CliRun.Project writing text that starts with { "plugins", because
            // the modules glob is spliced in just before it.
            File.WriteAllText(Path.Combine(dir, "sitecore.json"), File.ReadAllText(Path.Combine(dir, "sitecore.json")).Replace("{ \"plugins\"", "{ \"modules\": [ \"src/*/*.module.json\" ], \"plugins\""));
            Directory.CreateDirectory(Path.Combine(dir, "src", "Site"));
            Directory.CreateDirectory(Path.Combine(dir, "src", "Base"));
            File.WriteAllText(Path.Combine(dir, "src", "Base", "Base.module.json"), "{ \"namespace\": \"Base\", \"items\": { \"includes\": [ { \"name\": \"templates\", \"path\": \"/sitecore/templates/" + name + "\" } ] } }");
            // The rules argument is appended after the /Skip rule inside the same array, so it
            // must begin with a comma, as the Ops test's argument does.
            File.WriteAllText(Path.Combine(dir, "src", "Site", "Site.module.json"), $@"{{ ""namespace"": ""Site"", ""references"": [ ""base"" ],
  ""items"": {{ ""includes"": [ {{ ""name"": ""content"", ""path"": ""/sitecore/content/{name}"", ""rules"": [ {{ ""path"": ""/Skip"", ""scope"": ""Ignored"" }} {rules} ] }} ],
    ""excludedFields"": [ {{ ""fieldId"": ""{ExcludedField}"" }} ] }},
  ""roles"": [ {{ ""domain"": ""sitecore"", ""pattern"": ""^{name} "" }} ] }}");
            return dir;
        }

        /// <summary>
        /// For example, "Valid/Child" maps to src/Site/serialization/content/Valid/Child.yml, using
        /// the platform's separator.
        /// </summary>
        public static string ItemFile(string dir, string relativePath) =>
            Path.Combine(dir, "src", "Site", "serialization", "content", relativePath.Replace('/', Path.DirectorySeparatorChar) + ".yml");

        public static void WriteItem(string dir, string relativePath, string path, string id, string parentId, string title)
        {
            var file = ItemFile(dir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Title holds the given text, and the excluded field holds "local only", which the
            // pull test checks is not brought back.
            File.WriteAllText(file, $"---\nID: \"{id}\"\nParent: \"{parentId}\"\nTemplate: \"{ContentId}\"\nPath: {path}\nDB: master\nSharedFields:\n- ID: \"aaaaaaaa-0000-0000-0000-00000000000a\"\n  Hint: Title\n  Value: {title}\n- ID: \"{ExcludedField}\"\n  Value: local only\n");
        }

        public static void WriteRole(string dir, string role, string memberOf)
        {
            var file = Path.Combine(dir, "src", "Site", "serialization", "_roles", "sitecore", role + ".yml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The escapes produce the line Role: sitecore\<role>, followed by a MemberOf list with
            // one entry.
            File.WriteAllText(file, $"---\nRole: sitecore\\{role}\nMemberOf:\n- {memberOf}\n");
        }

        /// <summary>
        /// Root item, a child and a grandchild under /sitecore/content/&lt;name&gt;.
        /// </summary>
        public static (string Root, string Child, string Grandchild) WriteTree(string dir, string name, string title = "first")
        {
            // Fresh GUIDs on each call mean two projects writing the same name still produce
            // distinct item IDs.
            var ids = (Guid.NewGuid().ToString("D"), Guid.NewGuid().ToString("D"), Guid.NewGuid().ToString("D"));
            WriteItem(dir, name, $"/sitecore/content/{name}", ids.Item1, ContentId, title);
            // Each child's parent is the item above it, and the file nesting mirrors the item
            // path.
            WriteItem(dir, $"{name}/Child", $"/sitecore/content/{name}/Child", ids.Item2, ids.Item1, title);
            WriteItem(dir, $"{name}/Child/Grandchild", $"/sitecore/content/{name}/Child/Grandchild", ids.Item3, ids.Item2, title);
            return ids;
        }
    }

    public class SerializationTests
    {
        [Fact]
        public void Info_ShowsModulesInDependencyOrder_WithIncludesRulesAndRoles()
        {
            var dir = SerializationProject.Create("Info");

            var (exitCode, output) = CliRun.Run(dir, "ser", "info", "-v");

            Assert.Equal(0, exitCode);
            // Base is printed first because Site depends on it.
            Assert.True(output.IndexOf("Base") < output.IndexOf("Site"));
            Assert.Contains("Depends on: Base", output);
            Assert.Contains("content: /sitecore/content/Info", output);
            Assert.Contains("/Skip: scope Ignored", output);
            Assert.Contains("pattern:^Info ", output);
        }

        [Fact]
        public void Explain_TellsWhetherAndWhyAPathIsIncluded_AndItsFile()
        {
            var dir = SerializationProject.Create("Explain");

            var (exitCode, output) = CliRun.Run(dir, "ser", "explain", "-p", "/sitecore/content/Explain/Page");

            Assert.Equal(0, exitCode);
            Assert.Contains("/sitecore/content/Explain/Page is within /sitecore/content/Explain (scope ItemAndDescendants).", output);
            // The path shown is where the item would be serialized; no file has been written for
            // it.
            Assert.Contains("Serialized file not present at:" + Environment.NewLine + SerializationProject.ItemFile(dir, "Explain/Page"), output);

            output = CliRun.Run(dir, "ser", "explain", "-p", "/sitecore/content/Explain/Skip/Page").Output;
            // The rule path /Skip is resolved relative to the include, giving
            // /sitecore/content/Explain/Skip.
            Assert.Contains("excluded by rule /sitecore/content/Explain/Skip (scope Ignored)", output);
            Assert.Contains("is not included in any module configuration", output);
        }

        [Fact]
        public void Validate_ReportsFaults_AndFixMendsThem()
        {
            var dir = SerializationProject.Create("Valid");
            var (root, child, _) = SerializationProject.WriteTree(dir, "Valid");
            // Copying gives Child's ID a second file. Moving Grandchild up puts its file outside
            // the folder that its path implies.
            File.Copy(SerializationProject.ItemFile(dir, "Valid/Child"), SerializationProject.ItemFile(dir, "Valid/Copy"));
            File.Move(SerializationProject.ItemFile(dir, "Valid/Child/Grandchild"), SerializationProject.ItemFile(dir, "Valid/Grandchild"));

            var (exitCode, output) = CliRun.Run(dir, "ser", "validate");
            Assert.Equal(1, exitCode);
            Assert.Contains($"Item {child} is serialized twice", output);
            Assert.Contains("belongs in " + SerializationProject.ItemFile(dir, "Valid/Child/Grandchild"), output);

            // --fix exits with 0, after which validate reports no errors and Grandchild's file is
            // back where it belongs.
            Assert.Equal(0, CliRun.Run(dir, "ser", "validate", "--fix").ExitCode);
            Assert.Contains("No errors were detected.", CliRun.Run(dir, "ser", "validate").Output);
            Assert.True(File.Exists(SerializationProject.ItemFile(dir, "Valid/Child/Grandchild")));

            // Text that cannot be read as an item makes --fix fail with exit code 1.
            File.WriteAllText(SerializationProject.ItemFile(dir, "Valid/Broken"), "ID: [");
            (exitCode, output) = CliRun.Run(dir, "ser", "validate", "--fix");
            Assert.Equal(1, exitCode);
            Assert.Contains("Unreadable file", output);
        }

        [Fact]
        public void Watch_ThatFails_ReportsItsOwnError()
        {
            var (exitCode, output) = CliRun.Run(SerializationProject.Create("WatchFails"), "ser", "watch", "-n", "nowhere");

            Assert.Equal(1, exitCode);
            Assert.Contains("nowhere", output);
            // The error must name the unknown environment rather than a PlatformNotSupported
            // failure.
            Assert.DoesNotContain("PlatformNotSupported", output);
        }

        [Fact]
        public void PackageCreate_WritesTheChosenModulesItemsAndRoles()
        {
            var dir = SerializationProject.Create("Pkg");
            SerializationProject.WriteTree(dir, "Pkg");
            SerializationProject.WriteRole(dir, "Pkg Editors", "sitecore\\Author");

            var (exitCode, _) = CliRun.Run(dir, "ser", "package", "create", "-o", "out/site.itempackage", "-i", "Site");

            Assert.Equal(0, exitCode);
            using var zip = ZipFile.OpenRead(Path.Combine(dir, "out", "site.itempackage"));
            // Entries under items/ are reduced to their folder, so the three tree items read as
            // items/master three times. Ordinal order puts the capital S before the lower-case
            // names.
            Assert.Equal(new[] { "Site/serialization/_roles/sitecore/Pkg Editors.yml", "items/master", "items/master", "items/master", "modules/Site.json" },
                zip.Entries.Select(e => e.FullName.StartsWith("items/") ? Path.GetDirectoryName(e.FullName).Replace('\\', '/') : e.FullName).OrderBy(n => n, StringComparer.Ordinal));
            // The same create without -i exits with 1.
            Assert.Equal(1, CliRun.Run(dir, "ser", "package", "create", "-o", "out/site.itempackage").ExitCode);
        }
    }

    /// <summary>
    /// xUnit builds one StandInServer for the whole class and passes it to each test instance.
    /// </summary>
    public class SerializationServerTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer _server;

        public SerializationServerTests(StandInServer server)
        {
            _server = server;
        }

        private string LoggedIn(string name, string rules = "", string environment = "default", string allowWrite = "true")
        {
            var dir = SerializationProject.Create(name, rules);
            Assert.Equal(0, CliRun.Run(dir, "login", "-n", environment, "--client-credentials", "true", "--client-id", "cli-client", "--client-secret", "cli-client-secret",
                "--authority", _server.Url, "--cm", _server.Url, "--allow-write", allowWrite).ExitCode);
            return dir;
        }

        [Fact]
        public void PushThenPull_RoundTripsAModule_AndPublishedItemsReachWeb()
        {
            var source = LoggedIn("Trip");
            SerializationProject.WriteTree(source, "Trip");
            SerializationProject.WriteRole(source, "Trip Editors", "sitecore\\Author");
            // A dry run already lists the item creations it would make.
            Assert.Contains("[master] Created /sitecore/content/Trip/Child", CliRun.Run(source, "ser", "push", "--what-if").Output);

            var (exitCode, output) = CliRun.Run(source, "ser", "push", "--publish", "--targets", "web");
            Assert.Equal(0, exitCode);
            Assert.Contains("Role sitecore\\Author assigned to sitecore\\Trip Editors.", output);
            Assert.Contains("Publish to [web] Complete", output);

            // A second project with the same name starts empty and pulls what the first one
            // pushed.
            var copy = LoggedIn("Trip");
            Assert.Equal(0, CliRun.Run(copy, "ser", "pull", "--what-if").ExitCode);
            // pull --what-if writes no serialization folder.
            Assert.False(Directory.Exists(Path.Combine(copy, "src", "Site", "serialization")));
            Assert.Equal(0, CliRun.Run(copy, "ser", "pull").ExitCode);
            var pulled = File.ReadAllText(SerializationProject.ItemFile(copy, "Trip/Child/Grandchild"));
            Assert.Contains("Value: first", pulled);
            // The excluded field's value was not pushed, so it is absent from the pulled file.
            Assert.DoesNotContain("local only", pulled);
            Assert.Contains("- sitecore\\Author", File.ReadAllText(Path.Combine(copy, "src", "Site", "serialization", "_roles", "sitecore", "Trip Editors.yml")));

            File.WriteAllText(SerializationProject.ItemFile(source, "Trip/Child"), File.ReadAllText(SerializationProject.ItemFile(source, "Trip/Child")).Replace("Value: first", "Value: edited"));
            File.Delete(SerializationProject.ItemFile(source, "Trip/Child/Grandchild"));
            output = CliRun.Run(source, "ser", "push", "--publish", "--targets", "web").Output;
            Assert.Contains("[master] Updated /sitecore/content/Trip/Child", output);
            Assert.Contains("[master] Recycled /sitecore/content/Trip/Child/Grandchild", output);
            // Comparing master with web on the deleted path finds 0 changes: the publish removed
            // the recycled item from web as well.
            Assert.Contains("Discovered 0 changes", CliRun.Run(source, "ser", "diff", "-s", "default", "-d", "default", "--path", "/sitecore/content/Trip/Child/Grandchild",
                "--source-database", "master", "--destination-database", "web").Output);
            output = CliRun.Run(copy, "ser", "pull").Output;
            // The two changes are Child updated and Grandchild removed.
            Assert.Contains("Discovered 2 changes", output);
            Assert.Contains("Value: edited", File.ReadAllText(SerializationProject.ItemFile(copy, "Trip/Child")));
            Assert.False(File.Exists(SerializationProject.ItemFile(copy, "Trip/Child/Grandchild")));
        }

        [Fact]
        public void Push_KeepsToTheAllowedOperations_AndAReadOnlyEnvironmentIsRefused()
        {
            var dir = LoggedIn("Ops", rules: @", { ""path"": ""/Child"", ""allowedPushOperations"": ""CreateOnly"" }");
            SerializationProject.WriteTree(dir, "Ops");
            Assert.Equal(0, CliRun.Run(dir, "ser", "push").ExitCode);
            foreach (var item in new[] { "Ops", "Ops/Child" })
                File.WriteAllText(SerializationProject.ItemFile(dir, item), File.ReadAllText(SerializationProject.ItemFile(dir, item)).Replace("Value: first", "Value: second"));
            File.Delete(SerializationProject.ItemFile(dir, "Ops/Child/Grandchild"));

            var output = CliRun.Run(dir, "ser", "push").Output;

            // Only the root's update is pushed. The CreateOnly rule on /Child holds back both the
            // edit to Child and the deletion of Grandchild below it.
            Assert.Contains("Discovered 1 changes", output);
            Assert.Contains("[master] Updated /sitecore/content/Ops", output);

            // This project has the same name and server, but the environment is logged in with
            // allowWrite false.
            var readOnly = LoggedIn("Ops", allowWrite: "false");
            var (exitCode, refused) = CliRun.Run(readOnly, "ser", "push");
            Assert.Equal(1, exitCode);
            Assert.Contains("is not configured to allow writing data", refused);
            // Pulling is still allowed in the read-only environment.
            Assert.Equal(0, CliRun.Run(readOnly, "ser", "pull").ExitCode);
        }

        [Fact]
        public void Roles_MembershipChangesArePushed_AndOrphansRemovedOnlyWhenConfigured()
        {
            var dir = LoggedIn("Roles");
            SerializationProject.WriteRole(dir, "Roles A", "sitecore\\Author");
            SerializationProject.WriteRole(dir, "Roles B", "sitecore\\Author");
            Assert.Equal(0, CliRun.Run(dir, "ser", "push").ExitCode);

            // Role A is rewritten with a different MemberOf, and role B's file is deleted.
            SerializationProject.WriteRole(dir, "Roles A", "sitecore\\Designer");
            File.Delete(Path.Combine(dir, "src", "Site", "serialization", "_roles", "sitecore", "Roles B.yml"));
            var output = CliRun.Run(dir, "ser", "push").Output;
            Assert.Contains("Role sitecore\\Designer assigned to sitecore\\Roles A.", output);
            // The push output names role B, whose file was removed.
            Assert.Contains("sitecore\\Roles B", output);

            var copy = LoggedIn("Roles");
            // Inserts removeOrphansForRoles false ahead of settings, so a pull keeps local role
            // files that the server lacks.
            File.WriteAllText(Path.Combine(copy, "sitecore.json"), File.ReadAllText(Path.Combine(copy, "sitecore.json")).Replace("\"settings\"", "\"serialization\": { \"removeOrphansForRoles\": false }, \"settings\""));
            SerializationProject.WriteRole(copy, "Roles Local", "sitecore\\Author");
            CliRun.Run(copy, "ser", "pull");
            // B no longer exists on the server after the earlier push, and the local-only role
            // survives the pull.
            Assert.Equal(new[] { "Roles A.yml", "Roles Local.yml" }, Directory.GetFiles(Path.Combine(copy, "src", "Site", "serialization", "_roles", "sitecore")).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Contains("sitecore\\Designer", File.ReadAllText(Path.Combine(copy, "src", "Site", "serialization", "_roles", "sitecore", "Roles A.yml")));
        }

        [Fact]
        public void Diff_ShowsTheDifferencesBetweenEnvironments_AndPushCopiesThem()
        {
            using var other = new StandInServer();
            var dir = LoggedIn("Diff");
            Assert.Equal(0, CliRun.Run(dir, "login", "-n", "other", "--client-credentials", "true", "--client-id", "cli-client", "--client-secret", "cli-client-secret",
                "--authority", other.Url, "--cm", other.Url, "--allow-write", "true").ExitCode);
            SerializationProject.WriteTree(dir, "Diff");
            CliRun.Run(dir, "ser", "push");

            var output = CliRun.Run(dir, "ser", "diff", "-s", "default", "-d", "other").Output;
            Assert.Contains("[master] Created /sitecore/content/Diff/Child", output);
            // Root, Child and Grandchild exist on default but not on other.
            Assert.Contains("Discovered 3 changes", output);
            Assert.Equal(0, CliRun.Run(dir, "ser", "diff", "-s", "default", "-d", "other", "--push").ExitCode);
            // After diff --push, all three items compare equal.
            Assert.Contains("Discovered 0 changes after evaluating 3", CliRun.Run(dir, "ser", "diff", "-s", "default", "-d", "other").Output);

            File.WriteAllText(SerializationProject.ItemFile(dir, "Diff/Child"), File.ReadAllText(SerializationProject.ItemFile(dir, "Diff/Child")).Replace("Value: first", "Value: changed"));
            CliRun.Run(dir, "ser", "push");
            // Scoped to Child and run with -v, the diff also lists field-level changes.
            output = CliRun.Run(dir, "ser", "diff", "-s", "default", "-d", "other", "--path", "/sitecore/content/Diff/Child", "-v").Output;
            Assert.Contains("[master] Updated /sitecore/content/Diff/Child", output);
            Assert.Contains("Field Title: first -> changed", output);
            Assert.Contains("Discovered 1 changes", CliRun.Run(dir, "ser", "diff", "-s", "default", "-d", "other", "--path", "/sitecore/content/Diff/Child", "--push").Output);
            Assert.Contains("Discovered 0 changes", CliRun.Run(dir, "ser", "diff", "-s", "default", "-d", "other", "--path", "/sitecore/content/Diff/Child").Output);
        }

        [Fact]
        public void Watch_PullsWhatAnotherProjectPushes()
        {
            var watched = LoggedIn("Watch");
            var pusher = LoggedIn("Watch");
            SerializationProject.WriteTree(pusher, "Watch");
            var cli = Path.Combine(AppContext.BaseDirectory, "Sitecore.DevEx.Client.Cli.dll");
            // The watcher runs as its own dotnet process from the built DLL in the watched
            // project. It keeps running until it is killed in the finally block.
            using var watch = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { cli, "ser", "watch" }, WorkingDirectory = watched, RedirectStandardOutput = true });
            try
            {
                var line = "";
                // Reads lines until the ready message appears or the stream ends with null, then
                // pushes.
                while (line != null && !line.Contains("Watcher is online"))
                    line = watch.StandardOutput.ReadLine();
                Assert.Equal(0, CliRun.Run(pusher, "ser", "push").ExitCode);

                var file = SerializationProject.ItemFile(watched, "Watch/Child/Grandchild");
                // Polls every 200 ms, for at most 20 seconds, for the pulled Grandchild file.
                for (var deadline = DateTime.UtcNow.AddSeconds(20); !File.Exists(file) && DateTime.UtcNow < deadline; Thread.Sleep(200)) { }
                Assert.True(File.Exists(file));
            }
            finally
            {
                // Killing the process in finally stops the watcher even when an assertion fails.
                watch.Kill();
            }
        }

        [Fact]
        public void PackageInstall_PutsItemsAndRolesIntoTheServer_AndPublishes_AndAFailedPublishIsReported()
        {
            var dir = LoggedIn("Install");
            SerializationProject.WriteTree(dir, "Install");
            SerializationProject.WriteRole(dir, "Install Editors", "sitecore\\Author");
            CliRun.Run(dir, "ser", "package", "create", "-o", "site.itempackage");

            // An install run with --what-if does not report creating the role.
            Assert.DoesNotContain("Role sitecore\\Install Editors created", CliRun.Run(dir, "ser", "package", "install", "-f", "site.itempackage", "--what-if").Output);
            var (exitCode, output) = CliRun.Run(dir, "ser", "package", "install", "-f", "site.itempackage", "--publish");
            Assert.Equal(0, exitCode);
            Assert.Contains("Role sitecore\\Install Editors created.", output);
            Assert.Contains("Published 3 items", output);
            // A dry-run push finds nothing to change among the 3 items, so the installed items
            // match the files.
            Assert.Contains("Discovered 0 changes after evaluating 3", CliRun.Run(dir, "ser", "push", "--what-if").Output);

            File.WriteAllText(SerializationProject.ItemFile(dir, "Install"), File.ReadAllText(SerializationProject.ItemFile(dir, "Install")).Replace("Value: first", "Value: again"));
            (exitCode, output) = CliRun.Run(dir, "ser", "push", "--publish", "--targets", "nowhere");
            Assert.Equal(1, exitCode);
            Assert.Contains("Publish to [nowhere] failed.", output);
        }
    }
}
