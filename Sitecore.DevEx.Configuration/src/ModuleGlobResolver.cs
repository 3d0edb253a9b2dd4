/*
 * Reads module definition files named by a list of globs and returns them as deserialized
 * ModuleConfiguration objects. ReadModules splits the globs by prefix. Plain globs are matched
 * against the given root directory. Entries prefixed "nuget:" or "npm:" go to the external package
 * resolver, which installs the packages into a cache under the root; each installed package must
 * carry its own sitecore.json, whose module globs are then matched inside the package folder.
 * Package installs start as tasks before the local glob pass, and modules from packages are
 * flagged as external and appended after the local ones.
 */
using Microsoft.Extensions.FileSystemGlobbing;
using Microsoft.Extensions.FileSystemGlobbing.Abstractions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Sitecore.DevEx.Configuration.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Configuration
{
    /// <summary>
    /// Resolves the true root paths of Sitecore module definition as specified in the filesystem
    /// relative to a given root directory. Handles standard file system paths as well as embedded
    /// NuGet and Npm packages.
    /// </summary>
    [System.Obsolete("Will be removed in next major releases. Use Sitecore.DevEx.Configuration.Client.Serialization.SerializationModuleGlobResolver instead")]
    public class ModuleGlobResolver : IModuleGlobResolver
    {
        private const string _nuGetPrefix = "nuget:";
        private const string _npmPrefix = "npm:";
        private readonly Microsoft.Extensions.Logging.ILogger<ModuleGlobResolver> _logger;
        private readonly IExternalPackageResolver _externalPackageResolver;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleGlobResolver"/> class.
        /// </summary>
        /// <param name="logger">Instance of a logger.</param>
        /// <param name="externalPackageResolver">Instance of external NuGet/NPM package resolver.</param>
        public ModuleGlobResolver(
            Microsoft.Extensions.Logging.ILogger<ModuleGlobResolver> logger,
            IExternalPackageResolver externalPackageResolver)
        {
            this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this._externalPackageResolver = externalPackageResolver ?? throw new ArgumentNullException(nameof(externalPackageResolver));
        }

        /// <inheritdoc />
        public async Task<IReadOnlyList<T>> ReadModules<T>(
            string globRootDirectory,
            IReadOnlyList<string> moduleGlobs,
            JsonSerializerSettings serializerSettings = null,
            CancellationToken cancellationToken = default)
            where T : ModuleConfiguration
        {
            // An empty glob list fails immediately instead of returning no modules.
            if (moduleGlobs.Count == 0)
            {
                throw new InvalidConfigurationException("Root configuration does not contain any module path definitions. Please update modules section in your sitecore.json file.");
            }

            _logger.LogTrace("> Resolving modules from expressions: " + Environment.NewLine +
                             "  * " + string.Join(Environment.NewLine + "  * ", moduleGlobs));
            List<string> localModuleGlobs = new List<string>();
            List<string> nugetGlobs = new List<string>();
            List<string> npmGlobs = new List<string>();

            // Each entry goes to exactly one list; anything without a recognised prefix is treated
            // as a filesystem glob relative to globRootDirectory.
            foreach (string glob in moduleGlobs)
            {
                if (glob.StartsWith(_nuGetPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    nugetGlobs.Add(glob.Substring(_nuGetPrefix.Length));
                }
                else if (glob.StartsWith(_npmPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    npmGlobs.Add(glob.Substring(_npmPrefix.Length));
                }
                else
                {
                    localModuleGlobs.Add(glob);
                }
            }

            List<T> results = new List<T>();
            // Read from all external sources in parallel to speed it up.
            var tasks = new[]
            {
                ReadModulesFromNuGetPackages<T>(nugetGlobs, globRootDirectory, serializerSettings),
                ReadModulesFromNpmPackages<T>(npmGlobs, globRootDirectory, serializerSettings),
            };

            // Local modules are read synchronously and placed first in the result, ahead of all
            // package modules.
            results.AddRange(ReadModulesFromGlobs<T>(localModuleGlobs, globRootDirectory, serializerSettings));
            _logger.LogTrace($">> Resolved {results.Count} local module(s) using glob(s) {Environment.NewLine}  * {string.Join(Environment.NewLine + "  * ", localModuleGlobs)}");
            // Task.WhenAll keeps the array order, so NuGet modules precede npm modules. The
            // per-package results are lazy iterators, so each package's sitecore.json and module
            // files are actually read during this ToList, and any InvalidConfigurationException
            // from a package surfaces here.
            List<T> externalPackages = (await Task.WhenAll(tasks)).SelectMany(p => p).ToList();
            // Only package-derived modules get IsExternal set; ModuleGuard uses this flag to
            // refuse pull operations into them.
            MarkAsExternal(externalPackages);
            results.AddRange(externalPackages);
            return results;
        }

        private static void MarkAsExternal<T>(List<T> externalPackages)
            where T : ModuleConfiguration
        {
            foreach (var package in externalPackages)
            {
                package.IsExternal = true;
            }
        }

        /// <summary>
        /// Builds one case-insensitive matcher from all globs and reads every matched file. The
        /// matcher yields paths relative to the root, which are combined with the root again to
        /// open each file. The result is materialised, so every file is parsed before returning and
        /// the first unreadable file aborts the call.
        /// </summary>
        private static IReadOnlyList<T> ReadModulesFromGlobs<T>(IReadOnlyList<string> moduleGlobs, string globRootDirectory, JsonSerializerSettings serializerSettings)
            where T : ModuleConfiguration
        {
            Matcher globMatcher = new Matcher(StringComparison.OrdinalIgnoreCase);
            foreach (string moduleGlob in moduleGlobs)
            {
                globMatcher.AddInclude(moduleGlob);
            }

            return globMatcher.Execute(new DirectoryInfoWrapper(new DirectoryInfo(globRootDirectory)))
                              .Files
                              .Select(moduleFile => ReadModuleFile<T>(Path.Combine(globRootDirectory, moduleFile.Path), serializerSettings))
                              .ToArray();
        }

        private async Task<IEnumerable<T>> ReadModulesFromNuGetPackages<T>(IReadOnlyList<string> nuGetPackageSpecs, string rootDirectory, JsonSerializerSettings serializerSettings)
            where T : ModuleConfiguration
        {
            if (nuGetPackageSpecs.Count == 0)
            {
                return Enumerable.Empty<T>();
            }

            // NuGet packages are cached under <root>/.sitecore/package-cache/nuget;
            // CreateDirectory leaves an existing folder as it is.
            string nuGetPackageDirectory = Path.Combine(rootDirectory, ".sitecore", "package-cache", "nuget");
            _ = Directory.CreateDirectory(nuGetPackageDirectory);

            // Task.Run moves the install, including any synchronous part of the resolver call,
            // onto the thread pool, so the NuGet install, the npm install and the local glob pass
            // can overlap.
            var nugetPackages = await Task.Run(async () => await _externalPackageResolver.InstallNuGetPackages(nuGetPackageSpecs, nuGetPackageDirectory));
            // Packages whose resolved Path is null or whitespace are skipped without error.
            return ReadModulesFromPackageRootPath<T>(nugetPackages.Where(p => !string.IsNullOrWhiteSpace(p.Path)).Select(p => p.Path), serializerSettings);
        }

        private async Task<IEnumerable<T>> ReadModulesFromNpmPackages<T>(IReadOnlyList<string> npmPackageSpecs, string rootDirectory, JsonSerializerSettings serializerSettings)
            where T : ModuleConfiguration
        {
            if (npmPackageSpecs.Count == 0)
            {
                return Enumerable.Empty<T>();
            }

            // npm packages use the same cache layout, under an "npm" folder instead of "nuget".
            string npmPackageDirectory = Path.Combine(rootDirectory, ".sitecore", "package-cache", "npm");
            _ = Directory.CreateDirectory(npmPackageDirectory);

            var npmPackageRootPaths = await Task.Run(async () => await _externalPackageResolver.InstallNpmPackages(npmPackageSpecs, npmPackageDirectory));
            // The npm resolver yields package root folders directly, and they are read the same
            // way as NuGet package folders.
            return ReadModulesFromPackageRootPath<T>(npmPackageRootPaths, serializerSettings);
        }

        /// <summary>
        /// Lazy iterator over package folders. Globs from a package's sitecore.json are resolved
        /// against that package's own folder, never against the project root.
        /// </summary>
        private IEnumerable<T> ReadModulesFromPackageRootPath<T>(IEnumerable<string> packageDirectoryPaths, JsonSerializerSettings serializerSettings)
            where T : ModuleConfiguration
        {
            foreach (string packageDirectoryPath in packageDirectoryPaths)
            {
                string packageJsonPath = Path.Combine(packageDirectoryPath, "sitecore.json");
                // A missing sitecore.json, or one with an empty module list, stops the whole
                // resolution with an InvalidConfigurationException naming the package folder.
                if (!File.Exists(packageJsonPath))
                {
                    throw new InvalidConfigurationException("Package " + Path.GetFileName(packageDirectoryPath) + " did not contain a sitecore.json file to read modules from. Ensure the package is built with a sitecore.json pointing to modules in the package to read.");
                }

                RootConfiguration packageRootConfiguration = ReadPackageRootConfiguration(packageJsonPath, serializerSettings);
                if (packageRootConfiguration.Modules.Count == 0)
                {
                    throw new InvalidConfigurationException("Package " + Path.GetFileName(packageDirectoryPath) + " contained a sitecore.json file however there were no module definitions. To be usable at least one package-root-relative module glob must be defined.");
                }

                var modules = ReadModulesFromGlobs<T>(packageRootConfiguration.Modules, packageDirectoryPath, serializerSettings);
                _logger.LogTrace($">> Resolved {modules.Count} module(s) from package {Path.GetFileName(packageDirectoryPath)}");
                foreach (var module in modules)
                {
                    yield return module;
                }
            }
        }
        /// <summary>
        /// Deserializes a package's sitecore.json as a RootConfiguration using the caller's
        /// settings. JSON errors and ArgumentOutOfRangeException are rethrown as
        /// InvalidConfigurationException, with the file path appended on a new line and the
        /// original kept as the inner exception.
        /// </summary>
        private static RootConfiguration ReadPackageRootConfiguration(string packageJsonPath, JsonSerializerSettings serializerSettings)
        {
            try
            {
                using (StreamReader sitecoreJsonFilestream = File.OpenText(packageJsonPath))
                using (var jsonReader = new JsonTextReader(sitecoreJsonFilestream))
                {
                    return JsonSerializer.Create(serializerSettings)
                                         .Deserialize<RootConfiguration>(jsonReader);
                }
            }
            catch (JsonException ex)
            {
                throw new InvalidConfigurationException(ex.Message + Environment.NewLine + "  in " + packageJsonPath, ex);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw new InvalidConfigurationException(ex.Message + Environment.NewLine + "  in " + packageJsonPath, ex);
            }
        }

        /// <summary>
        /// Follows the same reading and error-wrapping pattern for a single module file,
        /// deserialized as the requested T.
        /// </summary>
        private static T ReadModuleFile<T>(string moduleFilePath, JsonSerializerSettings serializerSettings)
            where T : ModuleConfiguration
        {
            try
            {
                using (StreamReader sitecoreJsonFilestream = File.OpenText(moduleFilePath))
                using (var jsonReader = new JsonTextReader(sitecoreJsonFilestream))
                {
                    var config = JsonSerializer.Create(serializerSettings)
                                               .Deserialize<T>(jsonReader);
                    // SourceIdentifier records the full path the module was read from.
                    config.SourceIdentifier = moduleFilePath;
                    return config;
                }
            }
            catch (JsonException ex)
            {
                throw new InvalidConfigurationException(ex.Message + Environment.NewLine + "  in " + moduleFilePath, ex);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw new InvalidConfigurationException(ex.Message + Environment.NewLine + "  in " + moduleFilePath, ex);
            }
        }
    }
}
