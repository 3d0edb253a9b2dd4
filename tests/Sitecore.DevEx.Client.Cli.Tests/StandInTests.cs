using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Sitecore.DevEx.Client.Cli.Tests
{
    /// <summary>
    /// Login and environment info against the management server stand-in.
    /// </summary>
    public class StandInTests : IClassFixture<StandInServer>
    {
        /// <summary>
        /// xUnit creates one StandInServer for the whole class and passes that instance to each
        /// test's constructor, so every test talks to the same server process and reads the same
        /// log.
        /// </summary>
        private readonly StandInServer _server;

        public StandInTests(StandInServer server)
        {
            _server = server;
        }

        /// <summary>
        /// Re-reads user.json on every call, so each assertion sees what the latest CLI run wrote
        /// rather than an earlier snapshot.
        /// </summary>
        private static JToken Endpoint(string dir, string name) =>
            JObject.Parse(File.ReadAllText(Path.Combine(dir, ".sitecore", "user.json")))["endpoints"][name];

        [Fact]
        public void Login_DeviceFlowAndClientCredentials_StoreTokens()
        {
            var dir = CliRun.Project();

            // Without --client-credentials or -n, the tokens are expected under the endpoint named
            // default.
            var (exitCode, output) = CliRun.Run(dir, "login", "--authority", _server.Url, "--cm", _server.Url);

            Assert.Equal(0, exitCode);
            Assert.Contains("Login information has been saved.", output);
            Assert.NotEmpty((string)Endpoint(dir, "default")["accessToken"]);
            Assert.NotEmpty((string)Endpoint(dir, "default")["refreshToken"]);

            (exitCode, output) = CliRun.Run(dir, "login", "-n", "ci", "--client-credentials", "true", "--client-id", "cli-client",
                "--client-secret", "cli-client-secret", "--authority", _server.Url, "--cm", _server.Url);

            // The second login uses -n ci, so its tokens go to a separate "ci" endpoint in the
            // same user.json, next to default.
            Assert.Equal(0, exitCode);
            Assert.NotEmpty((string)Endpoint(dir, "ci")["accessToken"]);
            Assert.Equal(3600, (int)Endpoint(dir, "ci")["expiresIn"]);
        }

        [Fact]
        public void Tool_InstalledFromAFolderFeed_LogsInAsDotnetSitecore()
        {
            var dir = CliRun.Project();
            var project = Path.Combine(DotnetRun.Repository, "Sitecore.DevEx.Client.Cli");
            // With --no-build the package is made from existing build output for
            // DotnetRun.Configuration and written to CliRun.Feed, so the CLI project must already
            // be built in that configuration.
            Assert.Equal(0, DotnetRun.Run(dir, "pack", project, "--no-build", "-c", DotnetRun.Configuration, "-o", CliRun.Feed).ExitCode);
            // The local tool install below records the tool in a manifest, so one has to exist in
            // the directory first.
            Assert.Equal(0, DotnetRun.Run(dir, "new", "tool-manifest").ExitCode);
            var (exitCode, output) = DotnetRun.Run(dir, "tool", "install", "--local", "Sitecore.DevEx.Client.Cli", "--version", "1.0.0");
            // Passing the output as the message makes a failed install show dotnet's own text in
            // the test result.
            Assert.True(exitCode == 0, output);

            (exitCode, output) = DotnetRun.Run(dir, "sitecore", "login", "--client-credentials", "true", "--client-id", "cli-client",
                "--client-secret", "cli-client-secret", "--authority", _server.Url, "--cm", _server.Url);

            // The installed tool runs without -n, so the client credentials token is expected
            // under default.
            Assert.True(exitCode == 0, output);
            Assert.Contains("Login information has been saved.", output);
            Assert.NotEmpty((string)Endpoint(dir, "default")["accessToken"]);
        }

        [Fact]
        public void Login_WithAWrongSecret_FailsWithTheServersError()
        {
            var dir = CliRun.Project();

            var (exitCode, output) = CliRun.Run(dir, "login", "--client-credentials", "true", "--client-id", "cli-client",
                "--client-secret", "wrong", "--authority", _server.Url, "--cm", _server.Url);

            // The server's OAuth error code, invalid_client, must appear in the CLI's message,
            // with exit code 1.
            Assert.Equal(1, exitCode);
            Assert.Contains("Error while getting client credentials token: invalid_client", output);
            // A failed login must not create user.json at all.
            Assert.False(File.Exists(Path.Combine(dir, ".sitecore", "user.json")));
        }

        [Fact]
        public void EnvironmentInfo_PrintsTheServersInfo_AndSendsItsTelemetryEvent()
        {
            var dir = CliRun.Project();
            File.WriteAllText(Path.Combine(dir, "sitecore.json"), "{ \"plugins\": [] }");
            File.WriteAllText(Path.Combine(dir, "cdp.config.json"), $@"{{ ""Pos"": ""tests"", ""ClientKey"": ""stand-in-client-key"",
                ""BrowserIdCdpUrl"": ""{_server.Url}/cdp/browser/create.json"", ""EventCdpUrl"": ""{_server.Url}/cdp/event/create.json"",
                ""RequestTimeout"": 5, ""RetryTimeout"": 60 }}");
            // environment info needs a stored login, so one is made first with client credentials.
            Assert.Equal(0, CliRun.Run(dir, "login", "--client-credentials", "true", "--client-id", "cli-client",
                "--client-secret", "cli-client-secret", "--authority", _server.Url, "--cm", _server.Url).ExitCode);

            var (exitCode, output) = CliRun.Run(dir, "environment", "info");

            Assert.Equal(0, exitCode);
            // The \s+ accepts whatever spacing the output uses to align its columns.
            Assert.Matches(@"Instance Version:\s+Content management stand-in 1.0.0", output);
            Assert.Matches(@"Management services stand-in:\s+5.2.0", output);
            // WaitFor polls the server's log for up to ten seconds for the event's JSON with type
            // EnvironmentInfo and the pos from cdp.config.json.
            Assert.True(_server.WaitFor("\"type\":\"EnvironmentInfo\",\"pos\":\"tests\""));
        }
    }
}
