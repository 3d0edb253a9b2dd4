/*
 * Sets up project folders for the build-task tests and records what the tasks log. TestProject
 * writes sitecore.json, two module files and their YAML items into a new temp folder, plus a
 * user.json when given a server URL. Run attaches a new Engine and the folder to a task before
 * Execute, and Modules reads the module list back from a package zip. The assembly attribute turns
 * off parallel test runs in this assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SYMENIA.BuildComponents.Tests
{
    /// <summary>
    /// A project folder with sitecore.json and two modules, Alpha and Beta, each holding one item
    /// with a child below /sitecore/content under a name of its own; with a server, a user.json
    /// whose "default" environment logs in to it with client credentials.
    /// </summary>
    internal sealed class TestProject
    {
        /// <summary>
        /// Written as the Parent of every top item, so both modules' top items share one parent.
        /// </summary>
        private const string ContentId = "e6b6c0f3-ed58-4c8d-aeb2-082f3d708227";

        /// <summary>
        /// Each instance gets its own folder, named "symenia-build-" plus a 32-digit GUID, so tests
        /// never read each other's files.
        /// </summary>
        public string Dir { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "symenia-build-" + Guid.NewGuid().ToString("N"))).FullName;

        public string Alpha { get; }

        public TestProject(string serverUrl = null)
        {
            File.WriteAllText(Path.Combine(Dir, "sitecore.json"), @"{ ""modules"": [""src/*.module.json""], ""plugins"": [], ""settings"": { ""telemetryEnabled"": false } }");
            // Only Alpha's top path is kept for assertions; Beta exists so the include/exclude
            // cases have a second module.
            Alpha = Module("Alpha");
            Module("Beta");
            if (serverUrl != null)
            {
                Directory.CreateDirectory(Path.Combine(Dir, ".sitecore"));
                // Host and authority are both the one server URL. With useClientCredentials on,
                // the login uses the client id and secret given here.
                File.WriteAllText(Path.Combine(Dir, ".sitecore", "user.json"), $@"{{ ""endpoints"": {{ ""default"": {{ ""allowWrite"": true, ""host"": ""{serverUrl}"", ""authority"": ""{serverUrl}"",
  ""useClientCredentials"": true, ""clientId"": ""cli-client"", ""clientSecret"": ""cli-client-secret"" }} }} }}");
            }
        }

        /// <summary>The module file and its two items; returns the path of the top item.</summary>
        private string Module(string name)
        {
            // The GUID suffix gives paths such as /sitecore/content/Alpha-<32 hex digits>, so each
            // TestProject's items differ from those of every other run on the same server.
            var top = $"/sitecore/content/{name}-{Guid.NewGuid():N}";
            var folder = Directory.CreateDirectory(Path.Combine(Dir, "src", "serialization", name)).FullName;
            File.WriteAllText(Path.Combine(Dir, "src", name + ".module.json"),
                $@"{{ ""namespace"": ""{name}"", ""items"": {{ ""includes"": [ {{ ""name"": ""{name}"", ""path"": ""{top}"", ""database"": ""master"" }} ] }} }}");
            var id = Guid.NewGuid().ToString("D");
            // The top item is written as <last segment>.yml in src/serialization/<name>, and its
            // child goes in a folder of that same name beside it.
            Item(Path.Combine(folder, top.Split('/').Last() + ".yml"), id, ContentId, top);
            // The child's Parent is the top item's id, which links the two.
            Item(Path.Combine(folder, top.Split('/').Last(), "Child.yml"), Guid.NewGuid().ToString("D"), id, top + "/Child");
            return top;
        }

        private static void Item(string file, string id, string parent, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Uses "\n" line endings on every platform and a fixed Template id.
            File.WriteAllText(file, $"---\nID: \"{id}\"\nParent: \"{parent}\"\nTemplate: \"22222222-2222-2222-2222-222222222222\"\nPath: {path}\nDB: master\n");
        }

        /// <summary>Runs the task in this folder with a recording build engine.</summary>
        public (bool Result, Engine Engine) Run(SitecoreCommandLineTaskBase task)
        {
            var engine = new Engine();
            // BuildEngine must be set before Execute, because the task logs through it;
            // ProjectDirectory lets the task find sitecore.json here.
            task.BuildEngine = engine;
            task.ProjectDirectory = Dir;
            // The engine is returned with the result, so assertions can read the log even when
            // Execute fails.
            return (task.Execute(), engine);
        }

        /// <summary>The module names in a package, from its modules/*.json entries.</summary>
        public static string Modules(string package)
        {
            using var zip = ZipFile.OpenRead(package);
            // Example: entries modules/Beta.json and modules/Alpha.json give "Alpha,Beta". Entries
            // outside modules/ are ignored, and a package with none gives an empty string.
            return string.Join(",", zip.Entries.Where(e => e.FullName.StartsWith("modules/")).Select(e => Path.GetFileNameWithoutExtension(e.Name)).OrderBy(n => n));
        }
    }

    /// <summary>Keeps what a task logs.</summary>
    internal sealed class Engine : IBuildEngine
    {
        public List<BuildErrorEventArgs> Errors { get; } = new List<BuildErrorEventArgs>();

        public List<string> Messages { get; } = new List<string>();

        /// <summary>
        /// Joins all messages first, then all error messages, with "\n", so their original relative
        /// order is lost.
        /// </summary>
        public string Log => string.Join("\n", Messages.Concat(Errors.Select(e => e.Message)));

        public bool ContinueOnError => false;
        public int LineNumberOfTaskNode => 0;
        public int ColumnNumberOfTaskNode => 0;
        /// <summary>
        /// TaskLoggingHelper uses this file for errors logged without one, which is why RulesTests
        /// expects "test.proj".
        /// </summary>
        public string ProjectFileOfTaskNode => "test.proj";

        /// <summary>
        /// Nested project builds always report failure.
        /// </summary>
        public bool BuildProjectFile(string projectFileName, string[] targetNames, System.Collections.IDictionary globalProperties, System.Collections.IDictionary targetOutputs) => false;
        public void LogCustomEvent(CustomBuildEventArgs e) { }
        public void LogErrorEvent(BuildErrorEventArgs e) => Errors.Add(e);
        public void LogMessageEvent(BuildMessageEventArgs e) => Messages.Add(e.Message);
        /// <summary>
        /// Warnings are kept with the messages, so they show in Log but never in Errors.
        /// </summary>
        public void LogWarningEvent(BuildWarningEventArgs e) => Messages.Add(e.Message);
    }
}
