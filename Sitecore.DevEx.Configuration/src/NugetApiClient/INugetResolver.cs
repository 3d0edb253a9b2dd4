/*
 * Resolves a package's dependency information from its PackageInfo, then downloads it. Download
 * takes the resolved info, so resolving must come first.
 */
using System.Threading.Tasks;
using Sitecore.DevEx.Configuration.Models;
using NuGet.Protocol.Core.Types;

namespace Sitecore.DevEx.Configuration.NugetApiClient
{
  public interface INugetResolver
  {
    Task<SourcePackageDependencyInfo> ResolvePackageAsync(PackageInfo packageInfo);

    Task<DownloadResourceResult> DownloadPackageAsync(SourcePackageDependencyInfo packageToInstall, string nuGetPackageDirectory);
  }
}
