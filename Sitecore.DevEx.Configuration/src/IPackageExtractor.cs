/*
 * Extracts a downloaded NuGet package into the package directory and returns its PackageInfo.
 */
using System.Threading.Tasks;
using NuGet.Protocol.Core.Types;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Configuration
{
  public interface IPackageExtractor
  {
    Task<PackageInfo> ExtractPackage(DownloadResourceResult downloadResult, SourcePackageDependencyInfo packageToInstall, string nuGetPackageDirectory);
  }
}
