/*
 * Checks how an environment is chosen from the endpoints in .sitecore/user.json of a temporary
 * project: the default when no name is given, case-insensitive lookup, credentials inherited
 * through ref, environment variable overrides and errors. The constructor writes a minimal
 * sitecore.json so the directory counts as a project; each test then writes user.json with
 * WriteEndpoints and asks the provider from TestProject's container. Dispose hands cleanup to
 * TestProject.
 */
using System;
using System.Threading.Tasks;
using Sitecore.DevEx.Configuration.Models;
using Xunit;

namespace Sitecore.DevEx.Configuration.Tests
{
  public class EnvironmentConfigurationProviderTests : IDisposable
  {
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets its own TestProject.
    /// </summary>
    private readonly TestProject _project = new TestProject();

    public EnvironmentConfigurationProviderTests()
    {
      _project.Write("sitecore.json", @"{ ""modules"": [] }");
    }

    public void Dispose() => _project.Dispose();

    private Task<EnvironmentConfiguration> Get(string name)
      => _project.Get<IEnvironmentConfigurationProvider>().GetEnvironmentConfigurationAsync(_project.Root, name);

    /// <summary>
    /// The defaultEndpoint key is only written when one is given, e.g. WriteEndpoints(x, "other")
    /// gives { "endpoints": { x }, "defaultEndpoint": "other" }.
    /// </summary>
    private void WriteEndpoints(string endpoints, string defaultEndpoint = null)
    {
      string defaultJson = defaultEndpoint == null ? string.Empty : $@", ""defaultEndpoint"": ""{defaultEndpoint}""";
      _project.Write(".sitecore/user.json", $@"{{ ""endpoints"": {{ {endpoints} }}{defaultJson} }}");
    }

    /// <summary>
    /// Passing extra replaces the default authority entirely, so an endpoint given only a ref has
    /// no authority of its own.
    /// </summary>
    private static string Endpoint(string name, string host, string extra = @"""authority"": ""https://id.local/""")
      => $@"""{name}"": {{ ""host"": ""{host}"", {extra} }}";

    [Fact]
    public async Task WithoutAName_TakesTheEnvironmentNamedDefault()
    {
      WriteEndpoints(Endpoint("default", "https://a.local/") + "," + Endpoint("other", "https://b.local/"));

      // With no name and no defaultEndpoint, the environment named default is taken, not the first
      // one listed.
      Assert.Equal(new Uri("https://a.local/"), (await Get(null)).Host);
    }

    [Fact]
    public async Task WithoutAName_TakesTheDefaultEndpointOfUserJson()
    {
      WriteEndpoints(Endpoint("default", "https://a.local/") + "," + Endpoint("other", "https://b.local/"), defaultEndpoint: "other");

      // A defaultEndpoint in user.json wins over an environment that is named default.
      Assert.Equal(new Uri("https://b.local/"), (await Get(null)).Host);
    }

    [Fact]
    public async Task ByName_IgnoresCase()
    {
      WriteEndpoints(Endpoint("Staging", "https://s.local/"));

      EnvironmentConfiguration environment = await Get("STAGING");

      // The lookup ignores case, but the environment keeps the name as stored.
      Assert.Equal("Staging", environment.Name);
      Assert.Equal(new Uri("https://s.local/"), environment.Host);
    }

    [Fact]
    public async Task WithRef_TakesTheCredentialsOfTheReferencedEnvironment()
    {
      // The child has only a host and a ref, so everything else it has must come from base.
      WriteEndpoints(
        Endpoint("base", "https://base.local/", @"""authority"": ""https://id.local/"", ""accessToken"": ""t"", ""clientId"": ""cli""") + "," +
        Endpoint("child", "https://child.local/", @"""ref"": ""base"""));

      EnvironmentConfiguration child = await Get("child");

      // The host stays the child's own, while the authority, token and client id come from base.
      Assert.Equal(new Uri("https://child.local/"), child.Host);
      Assert.Equal(new Uri("https://id.local/"), child.Authority);
      Assert.Equal("t", child.AccessToken);
      Assert.Equal("cli", child.ClientId);
    }

    [Fact]
    public async Task ClientIdAndSecretVariables_ReplaceTheStoredOnes()
    {
      // Environment variables are shared by the whole process, so a random suffix keeps these
      // names unique; e.g. a name "ci1a2b3c4d" gives the prefix "SITECORE_CI1A2B3C4D_".
      string name = "ci" + Guid.NewGuid().ToString("N").Substring(0, 8);
      string prefix = $"SITECORE_{name.ToUpperInvariant()}_";
      WriteEndpoints(Endpoint(name, "https://ci.local/", @"""authority"": ""https://id.local/"", ""clientId"": ""stored"", ""useClientCredentials"": true"));
      Environment.SetEnvironmentVariable(prefix + "CLIENT_ID", "from-variable");
      Environment.SetEnvironmentVariable(prefix + "CLIENT_SECRET", "secret");
      try
      {
        EnvironmentConfiguration environment = await Get(name);

        Assert.Equal("from-variable", environment.ClientId);
        Assert.Equal("secret", environment.ClientSecret);
      }
      finally
      {
        // Clearing in finally keeps the variables from reaching other tests even when an assertion
        // fails.
        Environment.SetEnvironmentVariable(prefix + "CLIENT_ID", null);
        Environment.SetEnvironmentVariable(prefix + "CLIENT_SECRET", null);
      }
    }

    [Fact]
    public async Task UnknownEnvironmentOrReference_ThrowsInvalidConfiguration()
    {
      WriteEndpoints(Endpoint("child", "https://child.local/", @"""ref"": ""missing"""));

      // An unknown name and a ref to a missing environment both throw the same exception.
      await Assert.ThrowsAsync<InvalidConfigurationException>(() => Get("nope"));
      await Assert.ThrowsAsync<InvalidConfigurationException>(() => Get("child"));
    }
  }
}
