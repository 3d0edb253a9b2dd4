/*
 * Unpacks a downloaded NuGet package into a package directory and reports where it landed.
 * ExtractPackage gets a path resolver for the directory from the injected factory and extracts the
 * download stream if there is one. It then asks the resolver for the package's installed path and
 * returns it in a PackageInfo marked as extracted. When no download result is passed, extraction
 * is skipped and the package must already be present in the directory.
 */
using Sitecore.DevEx.Configuration.Models;
using System;
using System.Threading.Tasks;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Protocol.Core.Types;
using System.IO;
using System.Collections.Generic;
using NuGet.Packaging.Signing;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using NuGet.Common;

namespace Sitecore.DevEx.Configuration
{
    /// <inheritdoc />
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Blocker Vulnerability", "S3875:\"operator==\" should not be overloaded on reference types", Justification = "NuGet packages identity")]
    public class PackageExtractor : IPackageExtractor
    {
        private readonly IPackagePathResolverFactory _packagePathResolverFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageExtractor"/> class.
        /// </summary>
        /// <param name="packagePathResolverFactory">Factory of NuGet package path resolvers.</param>
        public PackageExtractor(IPackagePathResolverFactory packagePathResolverFactory)
        {
            _packagePathResolverFactory = packagePathResolverFactory;
        }

        /// <inheritdoc />
        public async Task<PackageInfo> ExtractPackage(DownloadResourceResult downloadResult, SourcePackageDependencyInfo packageToInstall, string nuGetPackageDirectory)
        {
            PackagePathResolver packagePathResolver = _packagePathResolverFactory.GetPackagePathResolver(nuGetPackageDirectory);
            // Extraction uses the NuGet v3 folder layout, writes no XML documentation files,
            // applies no client signing policy and logs nothing.
            var extractionContext = new PackageExtractionContext(PackageSaveMode.Defaultv3, XmlDocFileSaveMode.None, (ClientPolicyContext)null, NullLogger.Instance);

            if (downloadResult != null)
                try
                {
                    await ExtractPackageAsync(
                        downloadResult.PackageSource,
                        downloadResult.PackageStream,
                        packagePathResolver,
                        extractionContext,
                        CancellationToken.None);
                }
                catch (Exception)
                {
                    // Any extraction failure, whatever its type, is replaced by an
                    // InvalidConfigurationException naming the package id.
                    throw new InvalidConfigurationException($"Unable to extract NuGet package '{packageToInstall.Id}'. Package extraction failed.");
                }

            // This lookup also covers the case with no download, where a copy extracted earlier is
            // expected in the cache.
            string nugetDirectoryPath = packagePathResolver.GetInstalledPath(packageToInstall);

            // An empty path means the package is neither in the cache nor successfully extracted.
            if (string.IsNullOrEmpty(nugetDirectoryPath))
            {
                // Catch in case it doesn't get installed.
                throw new InvalidOperationException($"Could not find plugin {packageToInstall.Id} in package cache and having problems" +
                                                    "downloading it from Nuget. Please try again.");
            }

            return new PackageInfo($"{packageToInstall.Id}@{packageToInstall.Version.ToNormalizedString()}") { Path = nugetDirectoryPath, IsExtracted = true };
        }

        /// <summary>
        /// Thin wrapper over the static NuGet extractor; because it is internal and virtual, a
        /// derived class can replace the actual extraction.
        /// </summary>
        internal virtual async Task<IEnumerable<string>> ExtractPackageAsync(
            string source,
            Stream packageStream,
            PackagePathResolver packagePathResolver,
            PackageExtractionContext packageExtractionContext,
            CancellationToken token)
        {
            return await NuGet.Packaging.PackageExtractor.ExtractPackageAsync(source, packageStream, packagePathResolver, packageExtractionContext, token);
        }
    }
}
