/*
 * Passes each call straight to the NuGet DownloadResource or DependencyInfoResource given as the
 * last argument and adds no logic of its own. Routing these calls through INugetHelper lets
 * NugetApiResolver take any implementation in place of direct calls to NuGet resources.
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
  public class NugetHelper : INugetHelper
  {
    public async Task<DownloadResourceResult> GetDownloadResourceResultAsync(PackageIdentity identity, PackageDownloadContext downloadContext, string globalPackagesFolder,
      ILogger logger, CancellationToken token, DownloadResource downloadResource)
    {
      // The identity, download context, folder, logger and token are forwarded unchanged.
      return await downloadResource.GetDownloadResourceResultAsync(identity, downloadContext, globalPackagesFolder, logger, token);
    }

    public async Task<SourcePackageDependencyInfo> ResolvePackageAsync(PackageIdentity package, NuGetFramework projectFramework, SourceCacheContext cacheContext, ILogger log,
      CancellationToken token, DependencyInfoResource dependencyInfoResource)
    {
      return await dependencyInfoResource.ResolvePackage(package, projectFramework, cacheContext, log, token);
    }

    public async Task<IEnumerable<SourcePackageDependencyInfo>> ResolvePackagesAsync(string packageId, NuGetFramework projectFramework, SourceCacheContext cacheContext, ILogger log, CancellationToken token, DependencyInfoResource dependencyInfoResource)
    {
      // Returns the dependency info for the versions the source reports for this id;
      // NugetApiResolver chooses among them.
      return await dependencyInfoResource.ResolvePackages(packageId, projectFramework, cacheContext, log, token);
    }
  }
}
