/*
 * Installs NuGet and npm packages into directories supplied by the caller.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Configuration
{
  public interface IExternalPackageResolver
  {
    /// <summary>
    /// Returns package information for NuGet installs, whereas the npm method returns only the
    /// installed directories.
    /// </summary>
    ValueTask<IEnumerable<PackageInfo>> InstallNuGetPackages(IReadOnlyList<string> nuGetPackageSpecs, string nuGetPackageDirectory);

    /// <returns>Installed package directories.</returns>
    ValueTask<IEnumerable<string>> InstallNpmPackages(IReadOnlyList<string> npmPackageSpecs, string npmPackageDirectory);
  }
}
