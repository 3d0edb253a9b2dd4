/*
 * Drives the CLI end to end through CliRun. The tests check exit codes, printed messages and the
 * files that the commands leave in each project folder. They cover init, environment setup with
 * connect and environment, and the plugin commands against the local feed, including plugins that
 * fail to load. The environment tests start from a user.json written directly, in which an
 * endpoint named default already holds an access token.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Sitecore.DevEx.Configuration;
using Xunit;

namespace Sitecore.DevEx.Client.Cli.Tests
{
    public class CliTests
    {
        /// <summary>
        /// This is a single endpoint entry rather than a whole object, so callers can append more
        /// entries after a comma.
        /// </summary>
        private const string LoggedIn = @"""default"": { ""host"": ""http://127.0.0.1:5000/"", ""authority"": ""http://127.0.0.1:5000/"", ""accessToken"": ""token"" }";

        private static string ProjectWithEnvironments(string endpoints)
        {
            var dir = CliRun.Project();
            Directory.CreateDirectory(Path.Combine(dir, ".sitecore"));
            // defaultEndpoint names the current environment; the environment test expects set to
            // rewrite this value.
            File.WriteAllText(Path.Combine(dir, ".sitecore", "user.json"), $@"{{ ""endpoints"": {{ {endpoints} }}, ""defaultEndpoint"": ""default"" }}");
            return dir;
        }

        [Fact]
        public void Init_WritesTheProjectFiles_AndLeavesAnExistingSitecoreJsonAlone()
        {
            // The folder is made directly instead of with CliRun.Project, so no sitecore.json
            // exists and init has to write its own.
            var dir = Directory.CreateDirectory(Path.Combine(CliRun.Root, "init-" + Path.GetRandomFileName())).FullName;

            var (exitCode, output) = CliRun.Run(dir, "init");

            Assert.Equal(0, exitCode);
            Assert.Contains("Initialization complete.", output);
            var plugins = JObject.Parse(File.ReadAllText(Path.Combine(dir, "sitecore.json")))["plugins"].Select(p => (string)p).ToList();
            Assert.Equal(Constants.DefaultPluginsCollection, plugins.Select(p => p.Split('@')[0]));
            // Each entry must end with a three-part numeric version such as @1.2.3.
            Assert.All(plugins, p => Assert.Matches(@"@\d+\.\d+\.\d+$", p));
            Assert.Equal(new[] { "ModuleFile.schema.json", "RootConfigurationFile.schema.json", "UserConfiguration.schema.json" },
                Directory.GetFiles(Path.Combine(dir, ".sitecore", "schemas")).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Contains(".sitecore/user.json", File.ReadAllText(Path.Combine(dir, ".gitignore")));
            Assert.Contains("json.schemas", File.ReadAllText(Path.Combine(dir, ".vscode", "settings.json")));

            // The second init must leave this hand-edited file exactly as it is.
            var edited = "{ \"plugins\": [], \"settings\": { \"telemetryEnabled\": false } }";
            File.WriteAllText(Path.Combine(dir, "sitecore.json"), edited);
            // A cache file cut short by an interrupted write is read as empty.
            Directory.CreateDirectory(Path.Combine(dir, ".sitecore", ".cache"));
            File.WriteAllText(Path.Combine(dir, ".sitecore", ".cache", "dictionary.json"), "{\"browserId\":");
            (exitCode, output) = CliRun.Run(dir, "init");

            Assert.Equal(0, exitCode);
            Assert.Contains("Skipped existing file", output);
            Assert.Equal(edited, File.ReadAllText(Path.Combine(dir, "sitecore.json")));
        }

        [Fact]
        public void Connect_AddsAnEnvironmentThatRefersToAnother()
        {
            var dir = ProjectWithEnvironments(LoggedIn);

            var (exitCode, output) = CliRun.Run(dir, "connect", "-n", "dev", "--ref", "default", "--cm", "http://127.0.0.1:5001", "--allow-write", "true");

            Assert.Equal(0, exitCode);
            Assert.Contains("Environment 'dev' has been connected to 'default' environment", output);
            var dev = JObject.Parse(File.ReadAllText(Path.Combine(dir, ".sitecore", "user.json")))["endpoints"]["dev"];
            Assert.Equal("default", (string)dev["ref"]);
            // TrimEnd accepts a stored host with or without a trailing slash.
            Assert.Equal("http://127.0.0.1:5001", ((string)dev["host"]).TrimEnd('/'));
            Assert.True((bool)dev["allowWrite"]);
        }

        [Fact]
        public void Environment_ListSetCurrent_AndAnUnknownEnvironmentFails()
        {
            var dir = ProjectWithEnvironments(LoggedIn + @", ""dev"": { ""ref"": ""default"", ""host"": ""http://127.0.0.1:5001/"" }");

            // The star marks the current environment, default, which is listed before dev on a
            // later line.
            Assert.Matches(@"\*\s+default[\s\S]*\n\s+dev", CliRun.Run(dir, "environment", "list").Output);
            Assert.Equal(0, CliRun.Run(dir, "environment", "set", "-n", "dev").ExitCode);
            Assert.Equal("dev", (string)JObject.Parse(File.ReadAllText(Path.Combine(dir, ".sitecore", "user.json")))["defaultEndpoint"]);
            // current prints just the name; Trimmed strips the line break around it.
            Assert.Equal((0, "dev"), Trimmed(CliRun.Run(dir, "environment", "current")));

            var (exitCode, output) = CliRun.Run(dir, "environment", "set", "-n", "nowhere");

            Assert.Equal(1, exitCode);
            Assert.Contains("Environment 'nowhere' is not defined", output);
        }

        [Fact]
        public void PluginAddListRemove_InstallsFromTheFeed_AndTheStartLoadsThePluginsCommands()
        {
            var dir = CliRun.Project();

            var (exitCode, output) = CliRun.Run(dir, "plugin", "add", "-n", "TestPlugin.Hello", "--version", "1.0.0");

            Assert.Equal(0, exitCode);
            Assert.Contains("Successfully installed version 1.0.0 of plugin TestPlugin.Hello.", output);
            // The package is unpacked into the project's own cache under .sitecore, keeping the
            // lib layout that Pack wrote.
            Assert.True(File.Exists(Path.Combine(dir, ".sitecore", "package-cache", "nuget", "TestPlugin.Hello.1.0.0", "lib", "netstandard2.0", "Sitecore.DevEx.Client.Cli.TestPlugin.dll")));
            Assert.Contains("\"TestPlugin.Hello@1.0.0\"", File.ReadAllText(Path.Combine(dir, "sitecore.json")));
            // A new run loads the plugin named in sitecore.json, so the hello command exists.
            Assert.Equal((0, "Hello from the plugin"), Trimmed(CliRun.Run(dir, "hello")));
            Assert.Contains("[Installed] TestPlugin.Hello v.1.0.0", CliRun.Run(dir, "plugin", "list").Output);

            (exitCode, output) = CliRun.Run(dir, "plugin", "remove", "-n", "TestPlugin.Hello");

            Assert.Equal(0, exitCode);
            Assert.Contains("Successfully deleted version 1.0.0 of plugin TestPlugin.Hello", output);
            Assert.DoesNotContain("TestPlugin.Hello", File.ReadAllText(Path.Combine(dir, "sitecore.json")));
            // With the plugin removed, hello is not a known command, so the run exits non-zero.
            Assert.NotEqual(0, CliRun.Run(dir, "hello").ExitCode);
        }

        [Fact]
        public void PluginInit_AddsTheDefaultPluginsTheFeedHas()
        {
            var dir = CliRun.Project();

            var (exitCode, output) = CliRun.Run(dir, "plugin", "init", "--version", "1.0.0");

            Assert.Equal(0, exitCode);
            Assert.Contains("Successfully installed version 1.0.0 of plugin Sitecore.DevEx.Extensibility.Serialization.", output);
            // The file is expected to list exactly these two plugins, in this order.
            Assert.Equal(new[] { "Sitecore.DevEx.Extensibility.Serialization@1.0.0", "Sitecore.DevEx.Extensibility.ResourcePackage@1.0.0" },
                JObject.Parse(File.ReadAllText(Path.Combine(dir, "sitecore.json")))["plugins"].Select(p => (string)p));
        }

        [Fact]
        public void APluginThatCannotBeLoaded_IsListedAsFailed_AndTheProgramStillRuns()
        {
            // The project lists one package whose DLL cannot load, one id absent from the feed,
            // and one working plugin.
            var dir = CliRun.Project("TestPlugin.Broken@1.0.0", "Not.On.The.Feed@1.0.0", "TestPlugin.Hello@1.0.0");

            var (exitCode, output) = CliRun.Run(dir, "plugin", "list");

            // Exit code 0 shows that failed plugins do not stop the list command.
            Assert.Equal(0, exitCode);
            Assert.Contains("[Failed] TestPlugin.Broken@1.0.0", output);
            Assert.Contains("[Failed] Not.On.The.Feed@1.0.0", output);
            Assert.Contains("[Installed] TestPlugin.Hello v.1.0.0", output);
        }
    
        /// <summary>
        /// Trimming lets single-line output be compared exactly, whatever line break the command
        /// adds.
        /// </summary>
        private static (int, string) Trimmed((int ExitCode, string Output) run) => (run.ExitCode, run.Output.Trim());
    }
}
