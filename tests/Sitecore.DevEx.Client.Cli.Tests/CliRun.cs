/*
 * Runs the CLI in-process and builds the local package feed that the tests install plugins from.
 * On first use the static constructor creates a fresh temp root, writes a NuGet.Config there and
 * packs four 1.0.0 packages into the feed. Project then makes per-test folders under that root, so
 * the config applies to them. Run swaps the working directory and Console.Out around a call to
 * Program.Main and restores both afterwards. Both are process-wide state, which is why the
 * assembly turns off test parallelization.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sitecore.DevEx.Client.Cli.Tests
{
    /// <summary>
    /// Runs the program's own start in a project folder, capturing what it prints. All projects sit
    /// under one folder whose NuGet.Config names a local feed as the only source, because the NuGet
    /// sources are read once per process.
    /// </summary>
    internal static class CliRun
    {
        /// <summary>
        /// A new GUID in the folder name keeps each test process's feed and package caches apart
        /// from earlier runs.
        /// </summary>
        public static readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cli-tests-" + Guid.NewGuid().ToString("N"))).FullName;
        public static readonly string Feed = Directory.CreateDirectory(Path.Combine(Root, "feed")).FullName;

        static CliRun()
        {
            // Clearing the package sources leaves the local feed as the only source, and the
            // global packages folder also sits under the root, so installs resolve from the
            // packages written here.
            File.WriteAllText(Path.Combine(Root, "NuGet.Config"), $@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <config><add key=""globalPackagesFolder"" value=""{Path.Combine(Root, "global-packages")}"" /></config>
  <packageSources><clear /><add key=""local"" value=""{Feed}"" /></packageSources>
</configuration>");
            var plugin = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Sitecore.DevEx.Client.Cli.TestPlugin.dll"));
            Pack("TestPlugin.Hello", plugin);
            // One package carries three assemblies and YamlDotNet, all copied from the test output
            // folder.
            Pack("Sitecore.DevEx.Extensibility.Serialization", Array.ConvertAll(new[] { "Extensibility.Serialization", "Serialization.Client", "Serialization.Roles.Client" },
                name => Path.Combine(AppContext.BaseDirectory, $"Sitecore.DevEx.{name}.dll")).Append(Path.Combine(AppContext.BaseDirectory, "YamlDotNet.dll")).ToArray());
            // Three bytes are not a valid assembly, so this package holds a DLL that cannot be
            // loaded.
            Pack("TestPlugin.Broken", new byte[] { 1, 2, 3 });
            Pack("Sitecore.DevEx.Extensibility.ResourcePackage", Path.Combine(AppContext.BaseDirectory, "Sitecore.DevEx.Extensibility.ResourcePackage.dll"));
        }

        /// <summary>
        /// A new project folder with a sitecore.json listing the given plugins, telemetry off.
        /// </summary>
        public static string Project(params string[] plugins)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(dir, "sitecore.json"),
                $"{{ \"plugins\": [{string.Join(",", Array.ConvertAll(plugins, p => $"\"{p}\""))}], \"settings\": {{ \"telemetryEnabled\": false }} }}");
            return dir;
        }

        public static (int ExitCode, string Output) Run(string dir, params string[] args)
        {
            // Both values are saved first, so the finally block can put them back even if Main
            // throws.
            var directory = Environment.CurrentDirectory;
            var output = Console.Out;
            var writer = new StringWriter();
            Environment.CurrentDirectory = dir;
            Console.SetOut(writer);
            try
            {
                // GetResult blocks until Main has finished, so the captured text is read only
                // after all of its output.
                return (Program.Main(args).GetAwaiter().GetResult(), writer.ToString());
            }
            finally
            {
                Console.SetOut(output);
                Environment.CurrentDirectory = directory;
            }
        }

        /// <summary>
        /// A single raw DLL is stored under the test plugin's file name, whatever the package id.
        /// </summary>
        private static void Pack(string id, byte[] dll) => Pack(id, ("Sitecore.DevEx.Client.Cli.TestPlugin.dll", dll));

        /// <summary>
        /// A package holding the DLLs at the given paths.
        /// </summary>
        private static void Pack(string id, params string[] dllPaths) => Pack(id, Array.ConvertAll(dllPaths, p => (Path.GetFileName(p), File.ReadAllBytes(p))));

        private static void Pack(string id, params (string Name, byte[] Bytes)[] dlls)
        {
            // The file is named <id>.1.0.0.nupkg; for example, TestPlugin.Hello gives
            // TestPlugin.Hello.1.0.0.nupkg.
            using var zip = ZipFile.Open(Path.Combine(Feed, $"{id}.1.0.0.nupkg"), ZipArchiveMode.Create);
            using (var nuspec = new StreamWriter(zip.CreateEntry($"{id}.nuspec").Open()))
            {
                // The nuspec holds only the id, the version, authors and a description, and
                // declares no dependencies.
                nuspec.Write($@"<?xml version=""1.0""?><package xmlns=""http://schemas.microsoft.com/packaging/2013/05/nuspec.xsd""><metadata><id>{id}</id><version>1.0.0</version><authors>tests</authors><description>test plugin</description></metadata></package>");
            }

            foreach (var dll in dlls)
            {
                // Every DLL goes under lib/netstandard2.0, the layout the plugin test later looks
                // for in the project's package cache.
                using var entry = zip.CreateEntry("lib/netstandard2.0/" + dll.Name).Open();
                entry.Write(dll.Bytes, 0, dll.Bytes.Length);
            }
        }
    }
}
