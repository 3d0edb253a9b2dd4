/*
 * Runs each build task against StandInServer, which xUnit shares across this class as a class
 * fixture. The tasks run either directly through TestProject.Run or inside msbuild through
 * DotnetRun. Every test makes a TestProject with the server URL, whose user.json points the
 * "default" environment at that server, and then asserts on the logged text. Later steps depend on
 * earlier ones: items are pushed before they are published. The last two tests build a
 * hand-written project that imports the built targets file, and the VSIX project template restored
 * from a local folder feed.
 */
using System;
using System.IO;
using System.Linq;
using Sitecore.DevEx.Client.Cli.Tests;
using Xunit;

namespace SYMENIA.BuildComponents.Tests
{
    /// <summary>Each task against the stand-in, through MSBuild's task API and through a build.</summary>
    public class TaskTests : IClassFixture<StandInServer>
    {
        private readonly StandInServer _server;

        public TaskTests(StandInServer server) => _server = server;

        [Fact]
        public void PushSERToEnvironment_WhatIfChangesNothing_ThenPushesAndPublishes()
        {
            var project = new TestProject(_server.Url);

            // WhatIf makes the push report its plan: the log announces what-if mode and still
            // lists the item it would create.
            var (result, engine) = project.Run(new PushSERToEnvironment { Environment = "default", IncludeExcludeModules = "Include", SelectedModules = "Alpha", WhatIf = true });
            Assert.True(result, engine.Log);
            Assert.Contains("What if mode is active", engine.Log);
            // The real push below logs the same Created line again, which shows the what-if run
            // did not create the child.
            Assert.Contains($"[master] Created {project.Alpha}/Child", engine.Log);

            (result, engine) = project.Run(new PushSERToEnvironment { Environment = "default", IncludeExcludeModules = "Include", SelectedModules = "Alpha", PublishOnPush = true });
            // PublishOnPush makes the same run publish after pushing, ending with "Publishing is
            // finished".
            Assert.True(result, engine.Log);
            Assert.Contains($"[master] Created {project.Alpha}/Child", engine.Log);
            Assert.Contains("Publishing is finished", engine.Log);
        }

        [Fact]
        public void PublishItems_PublishesEachPathToTheTargets()
        {
            var project = new TestProject(_server.Url);
            // Pushes every module first, so Alpha and its child exist on the server before they
            // are published.
            Assert.True(project.Run(new PushSERToEnvironment { Environment = "default", IncludeExcludeModules = "IncludeAll" }).Result);

            var (result, engine) = project.Run(new PublishItems { Environment = "default", Paths = project.Alpha, Targets = "web", Languages = "en" });

            Assert.True(result, engine.Log);
            Assert.Contains("Publish to [web] Complete", engine.Log);
            // Two items are processed: Alpha's top item and its Child, the two items TestProject
            // writes per module.
            Assert.Contains($"Published {project.Alpha}: 2 items processed.", engine.Log);
        }

        [Fact]
        public void IndexTasks_PopulateTheNamedIndexes_RebuildEveryIndex()
        {
            var project = new TestProject(_server.Url);

            // Names a single index, so only that schema is populated.
            var (result, engine) = project.Run(new PopulateIndexSchema { Environment = "default", Indexes = "sitecore_master_index" });
            Assert.True(result, engine.Log);
            Assert.Contains("Populated the managed schema of sitecore_master_index", engine.Log);
            // The other index is never mentioned, which shows that Indexes limits the work.
            Assert.DoesNotContain("sitecore_web_index", engine.Log);

            (result, engine) = project.Run(new RebuildIndex { Environment = "default", Verbose = true });
            // Without Indexes the rebuild covers each index. Verbose adds one detail line per
            // index, matched here with any item count.
            Assert.True(result, engine.Log);
            Assert.Matches(@"Rebuilt sitecore_master_index\n  database master, state Built, \d+ items, schema populated\n", engine.Log);
            Assert.Contains("Rebuilt sitecore_web_index", engine.Log);

            (result, engine) = project.Run(new RebuildIndex { Environment = "default", Indexes = "nothing" });
            // An unknown index name fails the task rather than being skipped.
            Assert.False(result);
            Assert.Contains("Error rebuilding index: Unknown index 'nothing'.", engine.Log);
        }

        [Fact]
        public void ProjectBuild_RunsEveryJob_AndFailsOnAWrongEnvironment()
        {
            var project = new TestProject(_server.Url);
            // The targets file comes from the netstandard2.0 output of SYMENIA.BuildComponents for
            // the test's configuration, so that project must be built first.
            var targets = Path.Combine(DotnetRun.Repository, "SYMENIA.BuildComponents", "bin", DotnetRun.Configuration, "netstandard2.0", "SYMENIA.BuildComponents.targets");
            // Turns on every job through its properties and imports the targets after the empty
            // Build target. Each job is expected to run when Build runs, limited to the index
            // named in RebuildIndexIndexes.
            File.WriteAllText(Path.Combine(project.Dir, "Site.proj"), $@"<Project>
  <PropertyGroup>
    <OutputPath>out</OutputPath>
    <SERBuildPackage>true</SERBuildPackage>
    <SERPushDuringBuild>true</SERPushDuringBuild>
    <SERPushEnvironment>default</SERPushEnvironment>
    <SERPublishOnPush>true</SERPublishOnPush>
    <PublishItems>true</PublishItems>
    <PublishItemsEnvironment>default</PublishItemsEnvironment>
    <PublishItemsPaths>{project.Alpha}</PublishItemsPaths>
    <PopulateIndexSchema>true</PopulateIndexSchema>
    <PopulateIndexSchemaEnvironment>default</PopulateIndexSchemaEnvironment>
    <RebuildIndex>true</RebuildIndex>
    <RebuildIndexEnvironment>default</RebuildIndexEnvironment>
    <RebuildIndexIndexes>sitecore_web_index</RebuildIndexIndexes>
  </PropertyGroup>
  <Target Name=""Build"" />
  <Import Project=""{targets}"" />
</Project>");

            var (exitCode, output) = Build(project.Dir);
            // Output is the failure message, so a failing build shows its whole log.
            Assert.True(exitCode == 0, output);
            // OutputPath "out" plus the project name Site gives out/Site.itempackage.
            Assert.True(File.Exists(Path.Combine(project.Dir, "out", "Site.itempackage")));
            Assert.Contains($"[master] Created {project.Alpha}", output);
            Assert.Contains($"Published {project.Alpha}: 2 items processed.", output);
            Assert.Contains("Populated the managed schema of sitecore_web_index", output);
            Assert.Contains("Rebuilt sitecore_web_index", output);

            (exitCode, output) = Build(project.Dir, "-p:SERPushEnvironment=nowhere");
            // The command-line property overrides SERPushEnvironment from the file, so the push
            // fails and msbuild exits non-zero.
            Assert.NotEqual(0, exitCode);
            Assert.Contains("error : Error Pushing Serialization to 'nowhere': Environment 'nowhere' is not defined.", output);
        }

        [Fact]
        public void ProjectTemplate_OnThePackageFromAFolderFeed_RunsThePackageAndPushJobs()
        {
            var project = new TestProject(_server.Url);
            var feed = Path.Combine(project.Dir, "feed");
            // --no-build packs the existing binaries, so SYMENIA.BuildComponents must already be
            // built in this configuration.
            var (exitCode, output) = DotnetRun.Run(project.Dir, "pack", Path.Combine(DotnetRun.Repository, "SYMENIA.BuildComponents"), "--no-build", "-c", DotnetRun.Configuration, "-o", feed);
            Assert.True(exitCode == 0, output);
            // The config clears every other source and uses a packages folder inside the test
            // folder, so restore can only take the package just packed.
            File.WriteAllText(Path.Combine(project.Dir, "NuGet.Config"), $@"<configuration>
  <config><add key=""globalPackagesFolder"" value=""{Path.Combine(project.Dir, "packages")}"" /></config>
  <packageSources><clear /><add key=""feed"" value=""{feed}"" /></packageSources>
</configuration>");
            var template = File.ReadAllText(Path.Combine(DotnetRun.Repository, "SYMENIA.VSIX", "ProjectTemplates", "SYMENIAProject", "SYMENIAProject.symeniaproj"));
            // Fills the template tokens as project creation would: $guid1$ with a braced GUID and
            // $safeprojectname$ with "Site".
            File.WriteAllText(Path.Combine(project.Dir, "Site.symeniaproj"), template.Replace("$guid1$", Guid.NewGuid().ToString("B")).Replace("$safeprojectname$", "Site"));

            (exitCode, output) = DotnetRun.Run(project.Dir, "msbuild", "-restore", "Site.symeniaproj", "-nr:false", "-v:n",
                "-p:SERBuildPackage=true", "-p:SERPushDuringBuild=true", "-p:SERPushEnvironment=default");

            Assert.True(exitCode == 0, output);
            // With no output path given on the command line, the template puts the package under
            // bin/Debug.
            Assert.True(File.Exists(Path.Combine(project.Dir, "bin", "Debug", "Site.itempackage")));
            Assert.Contains($"[master] Created {project.Alpha}", output);
        }

        /// <summary>
        /// -nr:false keeps no msbuild worker nodes alive after the build, and -v:n lets the tasks'
        /// normal messages reach the captured output.
        /// </summary>
        private static (int ExitCode, string Output) Build(string dir, params string[] args) =>
            DotnetRun.Run(dir, new[] { "msbuild", "Site.proj", "-nologo", "-nr:false", "-v:n" }.Concat(args).ToArray());
    }
}
