/*
 * Finds and downloads plugin packages from the NuGet sources configured for the current directory.
 * ResolvePackageAsync turns a PackageInfo into a concrete package by trying each source in order,
 * accepting an exact version, a version range or no version, and writes the chosen version back
 * into the PackageInfo. DownloadPackageAsync then fetches that package into the global packages
 * folder unless it is already installed under the given directory. All NuGet lookups go through
 * INugetHelper, and the settings, source provider and cache context are static and shared by every
 * instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NuGet.Common;
using NuGet.Configuration;
using NuGet.Frameworks;
using NuGet.Packaging.Core;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using Sitecore.DevEx.Configuration.Models;

namespace Sitecore.DevEx.Configuration.NugetApiClient
{
  public class NugetApiResolver : INugetResolver
  {
    /// <summary>
    /// Loaded once, when the type is first used, from the working directory at that moment; later
    /// directory changes have no effect.
    /// </summary>
    private static readonly ISettings _settings = NuGet.Configuration.Settings.LoadDefaultSettings(Directory.GetCurrentDirectory());
    private static readonly SourceRepositoryProvider _sourceRepositoryProvider = new SourceRepositoryProvider(new PackageSourceProvider(_settings), Repository.Provider.GetCoreV3());
    private static readonly SourceCacheContext _sourceCacheContext = new SourceCacheContext();

    private readonly IPackagePathResolverFactory _packagePathResolverFactory;
    private readonly INugetHelper _nugetHelper;

    private readonly ILogger<NugetApiResolver> _logger;
    /// <summary>
    /// Per-instance snapshot of the configured sources; ResolvePackageAsync throws when it is
    /// empty.
    /// </summary>
    private readonly System.Collections.Generic.IEnumerable<SourceRepository> _repositories = _sourceRepositoryProvider.GetRepositories().ToArray();

    public NugetApiResolver(ILogger<NugetApiResolver> logger, IPackagePathResolverFactory packagePathResolverFactory, INugetHelper nugetHelper)
    {
      _ = packagePathResolverFactory ?? throw new ArgumentNullException(nameof(packagePathResolverFactory));
      _ = nugetHelper ?? throw new ArgumentNullException(nameof(nugetHelper));

      _logger = logger;
      _packagePathResolverFactory = packagePathResolverFactory;
      _nugetHelper = nugetHelper;
    }

    public async Task<DownloadResourceResult> DownloadPackageAsync(SourcePackageDependencyInfo packageToInstall, string nuGetPackageDirectory)
    {
      // A non-null path means the package is already in nuGetPackageDirectory, so nothing is
      // downloaded and null is returned.
      string packagePath = _packagePathResolverFactory.GetPackagePathResolver(nuGetPackageDirectory).GetInstalledPath(packageToInstall);
      DownloadResourceResult downloadResult = null;

      if (packagePath == null)
      {
        DownloadResource resource = await packageToInstall.Source.GetResourceAsync<DownloadResource>(CancellationToken.None);
        try
        {
          using SourceCacheContext cacheContext = new SourceCacheContext();
          // The package goes to the global packages folder from the NuGet settings, not to
          // nuGetPackageDirectory.
          downloadResult = await _nugetHelper.GetDownloadResourceResultAsync(packageToInstall, new PackageDownloadContext(cacheContext), SettingsUtility.GetGlobalPackagesFolder(_settings), NullLogger.Instance, CancellationToken.None, resource);
        }
        catch (Exception)
        {
          // Any failure is logged as a warning and the method returns null, the same result as for
          // an already installed package.
          _logger.LogWarning("Something went wrong during downloading of " + packageToInstall.Id + " plugin." + "Please check your Internet connection.");
        }
      }
      return downloadResult;
    }

    public async Task<SourcePackageDependencyInfo> ResolvePackageAsync(PackageInfo packageInfo)
    {
      VersionRange versionRange = null;
      NuGetVersion version = null;
      // IsWildcardVersion is set by PackageInfo when the version contains any of * ( ) [ ] ,.
      if (packageInfo.IsWildcardVersion)
      {
        // Only a non-empty version that fails to parse throws; an empty one leaves both
        // versionRange and version null.
        if (!VersionRange.TryParse(packageInfo.Version, out versionRange)
            && !string.IsNullOrEmpty(packageInfo.Version))
        {
          throw new InvalidConfigurationException("Version format is invalid. Please follow version strategy for Nuget https://docs.microsoft.com/en-us/nuget/concepts/package-versioning");
        }
      }
      else
      {
        if (!NuGetVersion.TryParse(packageInfo.Version, out version)
            && !string.IsNullOrEmpty(packageInfo.Version))
        {
          throw new InvalidConfigurationException($"'{packageInfo.Version}' is not a valid version string.");
        }
      }
      // A range or an empty version gives an identity without a version, which sends each source
      // down the list-all-versions branch below.
      PackageIdentity packageIdentity = new PackageIdentity(packageInfo.Name, packageInfo.IsWildcardVersion ? default(NuGetVersion) : version);

      if (!_repositories.Any())
      {
        throw new InvalidConfigurationException("Nuget config file doesn't have package sources." + Environment.NewLine + "Nuget config file path : " + _settings.GetConfigFilePaths().FirstOrDefault() + ".");
      }

      SourcePackageDependencyInfo packageToInstall = null;
      // The context is shared by every resolve in the process, so it is not disposed here.
      SourceCacheContext cacheContext = _sourceCacheContext;
      // Sources are tried in configuration order, and the first one that yields a package wins.
      foreach (SourceRepository sourceRepository in _repositories)
      {
        DependencyInfoResource dependencyInfoResource = await sourceRepository.GetResourceAsync<DependencyInfoResource>();
        // An exact version asks the source for that one package only.
        if (packageIdentity.HasVersion)
        {
          try
          {
            packageToInstall = await _nugetHelper.ResolvePackageAsync(packageIdentity, NuGetFramework.AnyFramework, cacheContext, NullLogger.Instance, CancellationToken.None, dependencyInfoResource);
          }
          catch (FatalProtocolException)
          {
            // Only FatalProtocolException is caught: that source is skipped with a trace message,
            // and other exceptions propagate.
            _logger.LogTrace($"Resolving of {packageIdentity.Id} with version {packageIdentity.Version} from {sourceRepository} failed.");
            continue;
          }
        }
        else
        {
          System.Collections.Generic.IEnumerable<SourcePackageDependencyInfo> resolvedPackages;
          try
          {
            resolvedPackages = await _nugetHelper.ResolvePackagesAsync(packageIdentity.Id, NuGetFramework.AnyFramework, cacheContext, NullLogger.Instance, CancellationToken.None, dependencyInfoResource);
          }
          catch (FatalProtocolException)
          {
            _logger.LogTrace($"Resolving of {packageIdentity.Id} from {sourceRepository} failed.");
            continue;
          }
          System.Collections.Generic.List<SourcePackageDependencyInfo> resolvedPackagesList = resolvedPackages.ToList();
          System.Collections.Generic.IEnumerable<NuGetVersion> resolvedPackagesVersions = resolvedPackagesList.Select(x => x.Version);
          if (resolvedPackagesList.Any())
          {
            if (versionRange != null)
            {
              // If no listed version fits the range, the match is null, no package equals it, and
              // the loop moves on to the next source.
              NuGetVersion versionBestMatch = versionRange.FindBestMatch(resolvedPackagesVersions);
              packageToInstall = resolvedPackagesList.FirstOrDefault(p => p.Version == (SemanticVersion) versionBestMatch);
            }
            else
            {
              // With no version given, the highest listed version wins; for example, 1.0.0 and
              // 2.1.0 give 2.1.0.
              packageToInstall = resolvedPackagesList.OrderByDescending(p => p.Version).FirstOrDefault();
            }
          }
        }

        if (packageToInstall != null)
        {
          break;
        }
      }
      if (packageToInstall == null)
      {
        // The message lists each source URI on its own tab-indented line.
        throw new InvalidConfigurationException($"Unable to find NuGet package '{packageInfo.Name}'. Ensure package names and versions are valid and that NuGet is installed."
                                                + Environment.NewLine + "Sources:" + Environment.NewLine + string.Join(Environment.NewLine, _repositories.Select(x => $"\t{x.PackageSource.SourceUri}")));
      }
      // Replaces the caller's version text with the resolved version, so a range such as "1.*"
      // becomes a concrete version string.
      packageInfo.Version = packageToInstall.Version.ToNormalizedString();
      return packageToInstall;
    }
  }
}
