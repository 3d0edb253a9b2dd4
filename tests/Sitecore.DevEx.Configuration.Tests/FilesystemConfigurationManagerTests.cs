/*
 * Checks the root configuration manager's reading and writing of sitecore.json and
 * .sitecore/user.json in a temporary project. Resolving starts in any directory, finds
 * sitecore.json above it and merges the endpoints from user.json; without user.json it falls back
 * to defaults, and outside a project it fails. Saving splits the configuration across the two
 * files in camelCase, writes nothing when validation fails, and can replace only the endpoints. A
 * token change on an environment that was read is written back to user.json with no save call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sitecore.DevEx.Configuration.Authentication;
using Sitecore.DevEx.Configuration.Models;
using Xunit;

namespace Sitecore.DevEx.Configuration.Tests
{
  public class FilesystemConfigurationManagerTests : IDisposable
  {
    /// <summary>
    /// One endpoint, "Dev", with both tokens, also set as the default endpoint.
    /// </summary>
    private const string UserJson = @"{
  ""endpoints"": {
    ""Dev"": { ""host"": ""https://cm.local/"", ""authority"": ""https://id.local/"", ""accessToken"": ""a1"", ""refreshToken"": ""r1"" }
  },
  ""defaultEndpoint"": ""Dev""
}";

    private readonly TestProject _project = new TestProject();

    public void Dispose() => _project.Dispose();

    /// <summary>
    /// Fetched from TestProject's container on each use.
    /// </summary>
    private IRootConfigurationManager Manager => _project.Get<IRootConfigurationManager>();

    [Fact]
    public async Task Resolve_WalksUpToSitecoreJsonAndMergesUserJson()
    {
      _project.Write("sitecore.json", @"{ ""modules"": [""src/*.module.json""], ""plugins"": [""Sitecore.DevEx.Extensibility.Serialization@5.0.0""], ""settings"": { ""telemetryEnabled"": false } }");
      _project.Write(".sitecore/user.json", UserJson);
      // Resolution starts two levels below the root, so it must walk up to find sitecore.json.
      string nested = Directory.CreateDirectory(Path.Combine(_project.Root, "src", "deep")).FullName;

      RootConfiguration configuration = await Manager.ResolveRootConfiguration(nested);

      Assert.Equal(_project.SitecoreJson, configuration.PhysicalPath);
      Assert.Equal(new[] { "src/*.module.json" }, configuration.Modules);
      Assert.Equal(new[] { "Sitecore.DevEx.Extensibility.Serialization@5.0.0" }, configuration.Plugins);
      Assert.False(configuration.Settings.TelemetryEnabled);
      Assert.Equal("Dev", configuration.DefaultEnvironment);
      // Looking up "dev" finds "Dev", so environment keys ignore case while Name keeps the stored
      // casing.
      EnvironmentConfiguration dev = configuration.Environments["dev"];
      Assert.Equal("Dev", dev.Name);
      Assert.Equal(new Uri("https://cm.local/"), dev.Host);
      Assert.Equal("a1", dev.AccessToken);
    }

    [Fact]
    public async Task Resolve_WithoutUserJson_HasNoEnvironments()
    {
      _project.Write("sitecore.json", @"{ ""modules"": [] }");

      RootConfiguration configuration = await Manager.ResolveRootConfiguration(_project.Root);

      Assert.Empty(configuration.Environments);
      // Without user.json the default environment name is "default" and version comparison is on.
      Assert.Equal("default", configuration.DefaultEnvironment);
      Assert.True(configuration.Settings.VersionComparisonEnabled);
    }

    [Fact]
    public async Task OutsideAProject_ResolvingAndReadingEndpointsThrowInvalidConfiguration()
    {
      // No sitecore.json is written, so both resolving and reading endpoints fail.
      await Assert.ThrowsAsync<InvalidConfigurationException>(() => Manager.ResolveRootConfiguration(_project.Root));
      await Assert.ThrowsAsync<InvalidConfigurationException>(() => Manager.ReadEndpointsConfiguration(_project.Root));
    }

    [Fact]
    public async Task Save_WritesBothFilesInCamelCase_AndReadsBackTheSame()
    {
      _project.Write("sitecore.json", @"{ ""modules"": [""a.module.json""] }");
      RootConfiguration configuration = await Manager.ResolveRootConfiguration(_project.Root);
      configuration.Plugins = new[] { "P@1.0.0" };
      // An environment added in memory, to be saved into user.json rather than sitecore.json.
      configuration.Environments["Prod"] = new EnvironmentConfiguration(_project.Get<IAuthenticationProviderFactory>())
      {
        Host = new Uri("https://prod.local/"),
        Authority = new Uri("https://id.local/"),
        AllowWrite = true
      };

      await Manager.SaveRootConfiguration(configuration);

      JObject root = JObject.Parse(File.ReadAllText(_project.SitecoreJson));
      Assert.Equal("P@1.0.0", (string)root["plugins"][0]);
      // Environments are not written into sitecore.json; they go to user.json as endpoints with
      // camelCase keys such as allowWrite.
      Assert.Null(root["environments"]);
      JObject user = JObject.Parse(File.ReadAllText(_project.UserJson));
      Assert.Equal("https://prod.local/", (string)user["endpoints"]["Prod"]["host"]);
      Assert.True((bool)user["endpoints"]["Prod"]["allowWrite"]);

      // Reading straight from sitecore.json's path must return the saved plugins and endpoint.
      var reread = await _project.Get<IRootConfigurationManager>().ReadRootConfiguration(_project.SitecoreJson);
      Assert.Equal(new[] { "P@1.0.0" }, reread.Plugins);
      Assert.True(reread.Environments["prod"].AllowWrite);
    }

    [Fact]
    public async Task Save_OfAnInvalidConfiguration_LeavesTheFilesAlone()
    {
      string original = @"{ ""modules"": [""a.module.json""] }";
      _project.Write("sitecore.json", original);
      RootConfiguration configuration = await Manager.ResolveRootConfiguration(_project.Root);
      // This environment has an authority but no host and a null factory; saving must fail
      // validation before either file is touched.
      configuration.Environments["broken"] = new EnvironmentConfiguration(null) { Authority = new Uri("https://id.local/") };

      await Assert.ThrowsAsync<InvalidConfigurationException>(() => Manager.SaveRootConfiguration(configuration));

      // sitecore.json keeps its exact original text and user.json is never created.
      Assert.Equal(original, File.ReadAllText(_project.SitecoreJson));
      Assert.False(File.Exists(_project.UserJson));
    }

    [Fact]
    public async Task SaveEndpoints_ReplacesEndpointsAndKeepsTheDefault()
    {
      _project.Write("sitecore.json", @"{ ""modules"": [] }");
      _project.Write(".sitecore/user.json", UserJson);
      IDictionary<string, EnvironmentConfiguration> endpoints = await Manager.ReadEndpointsConfiguration(_project.Root);
      endpoints["Dev"].AllowWrite = true;

      // Only the endpoints are passed in, yet the defaultEndpoint already in user.json must
      // survive the save.
      await Manager.SaveEndpointConfiguration(endpoints, _project.Root);

      JObject user = JObject.Parse(File.ReadAllText(_project.UserJson));
      Assert.True((bool)user["endpoints"]["Dev"]["allowWrite"]);
      Assert.Equal("Dev", (string)user["defaultEndpoint"]);
    }

    [Fact]
    public async Task ChangingATokenOfAReadEnvironment_SavesItToUserJson()
    {
      _project.Write("sitecore.json", @"{ ""modules"": [] }");
      _project.Write(".sitecore/user.json", UserJson);
      RootConfiguration configuration = await Manager.ResolveRootConfiguration(_project.Root);

      // Only the property is set; with no save call, user.json already holds the new access token
      // afterwards while the refresh token keeps its old value.
      configuration.Environments["Dev"].AccessToken = "a2";

      JObject user = JObject.Parse(File.ReadAllText(_project.UserJson));
      Assert.Equal("a2", (string)user["endpoints"]["Dev"]["accessToken"]);
      Assert.Equal("r1", (string)user["endpoints"]["Dev"]["refreshToken"]);
    }
  }
}
