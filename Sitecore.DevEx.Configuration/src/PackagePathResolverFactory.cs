/*
 * Creates a new NuGet PackagePathResolver rooted at the given package directory on each call.
 */
using NuGet.Packaging;

namespace Sitecore.DevEx.Configuration
{
    /// <inheritdoc />
    public class PackagePathResolverFactory : IPackagePathResolverFactory
    {
        /// <inheritdoc />
        public PackagePathResolver GetPackagePathResolver(string nugetPackageDirectory)
        {
            return new(nugetPackageDirectory);
        }
    }
}
