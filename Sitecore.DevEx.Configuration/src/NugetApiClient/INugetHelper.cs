/*
 * Declares three NuGet calls, each given the resource it runs against: downloading one exact
 * package into the global packages folder, and resolving dependency information either for one
 * exact version or for all versions of an id.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NuGet.Common;
using NuGet.Frameworks;
using NuGet.Packaging.Core;
using NuGet.Protocol.Core.Types;

namespace Sitecore.DevEx.Configuration.NugetApiClient
{
  /// <summary>
  /// The NuGet resource calls the resolver makes, behind an interface so they can be replaced.
  /// </summary>
  public interface INugetHelper
  {
    Task<DownloadResourceResult> GetDownloadResourceResultAsync(PackageIdentity identity, PackageDownloadContext downloadContext, string globalPackagesFolder,
      ILogger logger, CancellationToken token, DownloadResource downloadResource);

    /// <summary>
    /// Reports dependencies for the given target framework, for one exact identity.
    /// </summary>
    Task<SourcePackageDependencyInfo> ResolvePackageAsync(PackageIdentity package, NuGetFramework projectFramework, SourceCacheContext cacheContext, ILogger log,
      CancellationToken token, DependencyInfoResource dependencyInfoResource);

    /// <summary>
    /// Takes an id without a version, so it can return several entries.
    /// </summary>
    Task<IEnumerable<SourcePackageDependencyInfo>> ResolvePackagesAsync(string packageId, NuGetFramework projectFramework, SourceCacheContext cacheContext, ILogger log,
      CancellationToken token, DependencyInfoResource dependencyInfoResource);
  }
}
