/*
 * Checks how plugin and package specs of the form name@version are split and judged valid, and how
 * the external package resolver uses a NuGet cache folder. The PluginInfo rows show that a missing
 * version is invalid only when a version is required, and that extra '@' parts make a spec invalid
 * with the name cut at the first '@'. The PackageInfo rows show wildcard detection. The last test
 * works under a unique temp folder and deletes that folder afterwards.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using Sitecore.DevEx.Configuration.Models;
using Xunit;

namespace Sitecore.DevEx.Configuration.Tests
{
  public class PluginSpecTests
  {
    [Theory]
    [InlineData("Sitecore.DevEx.Extensibility.Serialization@5.1.25", true, true, "Sitecore.DevEx.Extensibility.Serialization", "5.1.25")]
    [InlineData("Plugin", true, false, "Plugin", "")]
    [InlineData("Plugin", false, true, "Plugin", "")]
    [InlineData("a@b@c", false, false, "a", "")]
    [InlineData("@1.0.0", true, false, "", "1.0.0")]
    public void PluginInfo_SplitsNameAndVersion(string spec, bool versionRequired, bool valid, string name, string version)
    {
      var plugin = new PluginInfo(spec, versionRequired);

      Assert.Equal(valid, plugin.IsValidSpecification);
      Assert.Equal(name, plugin.Name);
      Assert.Equal(version, plugin.Version);
    }

    [Fact]
    public void PluginInfo_WithoutRequiredVersion_DropsATrailingAt()
    {
      // A trailing '@' with nothing after it is accepted when no version is required, and
      // NugetPackageSpec drops the '@'.
      var plugin = new PluginInfo("Plugin@", isVersionRequired: false);

      Assert.True(plugin.IsValidSpecification);
      Assert.Equal("Plugin", plugin.NugetPackageSpec);
    }

    /// <summary>
    /// A version with '*', such as '1.*', is flagged as a wildcard. PackageSpec always echoes the
    /// input text unchanged.
    /// </summary>
    [Theory]
    [InlineData("Plugin@1.2.3", "Plugin", "1.2.3", false)]
    [InlineData("Plugin@1.*", "Plugin", "1.*", true)]
    [InlineData("Plugin", "Plugin", "", false)]
    public void PackageInfo_ParsesSpecAndRecognisesRanges(string spec, string name, string version, bool wildcard)
    {
      var package = new PackageInfo(spec);

      Assert.Equal(spec, package.PackageSpec);
      Assert.Equal(name, package.Name);
      Assert.Equal(version, package.Version);
      Assert.Equal(wildcard, package.IsWildcardVersion);
    }

    [Fact]
    public async Task InstallNuGetPackages_CreatesTheCacheFolderAndTakesCachedPackagesFromIt()
    {
      // The cache path sits three levels below a unique devex-tests folder, so the finally block
      // can climb '..' three times to remove the whole tree.
      string cache = Path.Combine(Path.GetTempPath(), "devex-tests-" + System.Guid.NewGuid().ToString("N"), ".sitecore", "package-cache", "nuget");
      // The extractor and the NuGet resolver are null, so the test only covers the cache-folder
      // behaviour asserted below.
      var resolver = new ExternalPackageResolver(NullLoggerFactory.Instance, packageExtractor: null, nugetResolver: null);
      try
      {
        // An empty spec list returns no packages but still creates the cache folder, which the
        // next assert checks.
        Assert.Empty(await resolver.InstallNuGetPackages(new string[0], cache));
        Assert.True(Directory.Exists(cache));

        Directory.CreateDirectory(Path.Combine(cache, "Plugin.1.0.0"));
        PackageInfo installed = (await resolver.InstallNuGetPackages(new[] { "Plugin@1.0.0" }, cache)).Single();

        Assert.True(installed.IsExtracted);
        Assert.Equal(Path.Combine(cache, "Plugin.1.0.0"), installed.Path);
      }
      finally
      {
        // Deletes from the cache path's third ancestor, the devex-tests-<guid> folder, so the
        // .sitecore tree created above goes too.
        Directory.Delete(Path.GetFullPath(Path.Combine(cache, "..", "..", "..")), recursive: true);
      }
    }
  }
}
