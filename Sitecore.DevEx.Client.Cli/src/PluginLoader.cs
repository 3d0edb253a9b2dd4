using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.Devex.Client.Cli.Extensibility;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Plugin;
using Sitecore.DevEx.Configuration.Services.Interfaces;

namespace Sitecore.DevEx.Client.Cli
{
    /// <summary>
    /// Installs the plugins sitecore.json lists into .sitecore/package-cache/nuget/&lt;Id&gt;.&lt;Version&gt;/
    /// (a cached one is not fetched again) and loads every DLL of the package's lib/netstandard2.0/.
    /// An assembly the program itself has is taken from the program, and one already loaded is not
    /// loaded again. A plugin that cannot be installed or loaded, or has no public
    /// <see cref="ISitecoreCliExtension"/>, is recorded as failed.
    /// </summary>
    internal static class PluginLoader
    {
        private static readonly HashSet<string> HostAssemblies = new HashSet<string>(
            ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") ?? string.Empty).Split(Path.PathSeparator).Select(Path.GetFileNameWithoutExtension),
            StringComparer.OrdinalIgnoreCase);

        static PluginLoader()
        {
            AssemblyLoadContext.Default.Resolving += (context, name) => FindLoaded(name.Name);
        }

        public static async Task<List<(string Spec, ISitecoreCliExtension Extension)>> LoadAsync(
            string configPath, IJsonConfigurationReader reader, IExternalPackageResolver resolver, IFailedPluginService failedPlugins, ILogger logger)
        {
            var extensions = new List<(string, ISitecoreCliExtension)>();
            if (configPath == null)
            {
                return extensions;
            }

            var cachePath = Path.Combine(Path.GetDirectoryName(configPath), ".sitecore", "package-cache", "nuget");
            foreach (var plugin in reader.GetPluginsFromSitecoreJson(configPath))
            {
                try
                {
                    var package = (await resolver.InstallNuGetPackages(new[] { plugin.NugetPackageSpec }, cachePath)).Single();
                    if (!package.IsExtracted)
                    {
                        throw new InvalidOperationException("the package is not installed");
                    }

                    var found = Directory.GetFiles(Path.Combine(package.Path, "lib", "netstandard2.0"), "*.dll")
                        .Select(LoadAssembly).Where(a => a != null).ToList()
                        .SelectMany(a => a.GetExportedTypes())
                        .Where(t => t.IsClass && !t.IsAbstract && typeof(ISitecoreCliExtension).IsAssignableFrom(t))
                        .Select(t => (ISitecoreCliExtension)Activator.CreateInstance(t)).ToList();
                    if (found.Count == 0)
                    {
                        throw new InvalidOperationException($"it has no public {nameof(ISitecoreCliExtension)}");
                    }

                    extensions.AddRange(found.Select(e => (plugin.NugetPackageSpec, e)));
                }
                catch (Exception ex)
                {
                    RecordFailure(failedPlugins, logger, plugin.NugetPackageSpec, ex);
                }
            }

            return extensions;
        }

        public static void RecordFailure(IFailedPluginService failedPlugins, ILogger logger, string spec, Exception ex)
        {
            logger.LogDebug($"Plugin {spec} failed to load: {ex.Message}");
            failedPlugins.AddFailedPlugin(spec);
        }

        /// <summary>
        /// Returns the plugin's own assembly, loaded once per name, or null when the program has one
        /// of that name (the program's copy is used).
        /// </summary>
        private static Assembly LoadAssembly(string path)
        {
            var name = AssemblyName.GetAssemblyName(path).Name;
            if (HostAssemblies.Contains(name))
            {
                return null;
            }

            return FindLoaded(name) ?? AssemblyLoadContext.Default.LoadFromAssemblyPath(path);
        }

        private static Assembly FindLoaded(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
