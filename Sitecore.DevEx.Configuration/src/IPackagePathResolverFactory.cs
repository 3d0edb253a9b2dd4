/*
 * Creates a NuGet PackagePathResolver for the given package directory.
 */
using NuGet.Packaging;

namespace Sitecore.DevEx.Configuration
{
  public interface IPackagePathResolverFactory
  {
    PackagePathResolver GetPackagePathResolver(string nugetPackageDirectory);
  }
}
