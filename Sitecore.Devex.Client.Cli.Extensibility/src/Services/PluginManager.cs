/*
 * Manages the plugin list stored in the root configuration. Adding resolves the configuration,
 * installs the NuGet package into a cache folder beside that configuration, and reconciles the
 * result with any existing entry for the same name. Only then does it save the list and raise
 * PluginAdded. Listing and removing read the same list; removing also saves it. Entries have the
 * form "name@version", and every lookup matches the "name@" prefix without regard to case.
 * Problems such as a bad spec or an existing version are logged and cause a return, not an
 * exception.
 */
namespace Sitecore.Devex.Client.Cli.Extensibility.Services
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Threading.Tasks;
  using Sitecore.DevEx.Client.Abstractions;
  using Sitecore.DevEx.Client.Logging;
  using Sitecore.DevEx.Configuration;
  using Sitecore.DevEx.Configuration.Models;
  using Sitecore.DevEx.Configuration.Plugin;
  using Microsoft.Extensions.Logging;

  public class PluginManager : IPluginManager
  {
    /// <summary>
    /// Resolves the configuration that owns the plugin list and persists changes to it.
    /// </summary>
    private readonly IRootConfigurationManager _rootConfigurationManager;
    private readonly ILogger<PluginManager> _logger;
    /// <summary>
    /// Downloads and extracts NuGet packages for AddPluginAsync.
    /// </summary>
    private readonly IExternalPackageResolver _externalPackageResolver;
    private readonly IFileProvider _fileProvider;
    /// <summary>
    /// Consulted only when listing, to mark entries that failed to load.
    /// </summary>
    private readonly IFailedPluginService _failedPluginService;

    /// <summary>
    /// Raised synchronously at the end of a successful AddPluginAsync, after the configuration has
    /// been saved.
    /// </summary>
    public event PluginEventHandler PluginAdded;

    /// <summary>
    /// Every dependency is required, and a null one throws ArgumentNullException. The logger is
    /// created from the factory rather than injected directly.
    /// </summary>
    public PluginManager(
        ILoggerFactory loggerFactory,
        IRootConfigurationManager rootConfigurationManager,
        IExternalPackageResolver externalPackageResolver,
        IFileProvider fileProvider,
        IFailedPluginService failedPluginService)
    {
      _logger = loggerFactory?.CreateLogger<PluginManager>() ?? throw new ArgumentNullException(nameof(loggerFactory));
      _rootConfigurationManager = rootConfigurationManager ?? throw new ArgumentNullException(nameof(rootConfigurationManager));
      _externalPackageResolver = externalPackageResolver ?? throw new ArgumentNullException(nameof(externalPackageResolver));
      _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
      _failedPluginService = failedPluginService ?? throw new ArgumentNullException(nameof(failedPluginService));
    }

    public async Task AddPluginAsync(string configPath, string pluginName, string pluginVersion, bool overwrite = true)
    {
      var rootConfig = await _rootConfigurationManager
          .ResolveRootConfiguration(configPath)
          .ConfigureAwait(false);

      var pluginInfo = new PluginInfo($"{pluginName}@{pluginVersion}", false);

      if (!pluginInfo.IsValidSpecification)
      {
        _logger.LogError(pluginInfo.InvalidSpecificationMessage);
        return;
      }

      // cache path:
      var cachePath = Path.Combine(Path.GetDirectoryName(rootConfig.PhysicalPath), ".sitecore", "package-cache", "nuget");

      // Packages go under .sitecore/package-cache/nuget, in the directory that holds the root
      // configuration file.
      var installedPackages = await _externalPackageResolver
          .InstallNuGetPackages(new[] { pluginInfo.NugetPackageSpec }, cachePath)
          .ConfigureAwait(false);

      // Materialized once so the result is not enumerated again by the lookups below.
      var packageInfos = installedPackages as PackageInfo[] ?? installedPackages.ToArray();

      // Only the returned package whose name equals the requested name, ignoring case, counts as
      // the plugin. Any other returned packages are ignored.
      PackageInfo installedPackageInfo = packageInfos.FirstOrDefault(x => x.Name.Equals(pluginName, StringComparison.OrdinalIgnoreCase));
      string existingPlugin = rootConfig.Plugins.Where(p => p.StartsWith($"{pluginName}@", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

      // A request that resolved to no package with the requested name is reported and not recorded.
      if (installedPackageInfo == null)
      {
        _logger.LogConsole(
            LogLevel.Error,
            $"Failed to install version {pluginVersion} of plugin {pluginName}.", ConsoleColor.Red);

        return;
      }

      // The version and name are replaced with what was installed.
      pluginVersion = installedPackageInfo.Version;
      // The version is always taken from the installed package. The name is replaced only when the
      // package reports one, which lets the stored entry keep the package's own casing.
      if (!string.IsNullOrEmpty(installedPackageInfo.Name))
      {
        pluginName = installedPackageInfo.Name;
      }

      var plugin = $"{pluginName}@{pluginVersion}";

      var updatedState = false;

      // Comparing case-insensitively means an identical name and version is reported and nothing
      // is saved.
      if (string.Equals(plugin, existingPlugin, StringComparison.InvariantCultureIgnoreCase))
      {
        _logger.LogConsoleInformation(
            $"You have already installed version {pluginVersion} of plugin {pluginName}.",
            ConsoleColor.Yellow);
        return;
      }

      if (!string.IsNullOrEmpty(existingPlugin))
      {
        // The old entry is removed only in memory here. If the extraction check below fails, the
        // unsaved list is discarded with it.
        if (overwrite)
        {
          rootConfig.Plugins = rootConfig.Plugins.Where(x => !string.Equals(x, existingPlugin, StringComparison.CurrentCultureIgnoreCase)).ToArray();
          updatedState = true;
        }
        else
        {
          // The entry matched "name@", so index 1 always exists, but it may be empty. The empty
          // case is handled by the message below.
          var existingPluginVersion = existingPlugin.Split('@')[1];

          var sb = new StringBuilder();

          sb.Append(string.IsNullOrWhiteSpace(existingPluginVersion) ? $"You have already {pluginName} installed. " : $"You have already installed version {existingPluginVersion} of plugin {pluginName}. ");
          sb.Append("Use --overwrite option to update existing plugin.");

          _logger.LogConsoleInformation(
              sb.ToString(),
              ConsoleColor.Yellow);
          return;
        }
      }

      // A package that was found but not extracted is treated as a failed install.
      if (installedPackageInfo.IsExtracted == false)
      {
        _logger.LogConsole(
            LogLevel.Error,
            $"Failed to install version {pluginVersion} of plugin {pluginName}.", ConsoleColor.Red);

        return;
      }

      // The entry is appended at the end, so an updated plugin moves to the end of the list.
      rootConfig.Plugins = rootConfig.Plugins.Concat(new[] { plugin }).ToArray();
      await _rootConfigurationManager
          .SaveRootConfiguration(rootConfig)
          .ConfigureAwait(false);

      _logger.LogConsoleInformation(updatedState
          ? $"Successfully updated to version {pluginVersion} of plugin {pluginName}."
          : $"Successfully installed version {pluginVersion} of plugin {pluginName}.", ConsoleColor.DarkGreen);

      // Subscribers get a spec marked true.
      OnPluginAdded(new PluginAddedEventArgs()
      {
        PluginInfo = new PluginInfo(installedPackageInfo?.PackageSpec, true)
      });
    }

    /// <summary>
    /// Returns the fixed set of plugin names that PluginInitTask installs.
    /// </summary>
    public IEnumerable<string> GetDefaultPlugins()
    {
      return Constants.DefaultPluginsCollection;
    }

    /// <summary>
    /// Writes one line per configured entry, in stored order. A configuration with no plugins
    /// prints only the heading.
    /// </summary>
    public async Task ListOfPluginsAsync(string configPath)
    {
      var rootConfig = await _rootConfigurationManager
        .ResolveRootConfiguration(configPath);

      _logger.LogConsoleInformation("List of plugins:", ConsoleColor.Yellow);

      foreach (var plugin in rootConfig.Plugins)
      {
        var pluginDisplayName = plugin.Replace("@", " v.");

        // The failure lookup uses the raw "name@version" entry, and failed entries are printed in
        // that raw form.
        if (_failedPluginService.IsFailed(plugin))
        {
          _logger.LogConsoleInformation($"[Failed] {plugin}", ConsoleColor.Red);
          _logger.LogConsoleVerbose("      Make sure that the plugin is installed and compatible with the current version of CLI.", ConsoleColor.DarkGray);
        }
        else
        {
          _logger.LogConsoleInformation($"[Installed] {pluginDisplayName}", ConsoleColor.Green);
        }
      }
    }

    /// <summary>
    /// Removes every entry whose prefix is "name@", ignoring case. An unknown name is logged as an
    /// error, and nothing is saved.
    /// </summary>
    public async Task RemovePlugin(string configPath, string pluginName)
    {
      var rootConfig = await _rootConfigurationManager
          .ResolveRootConfiguration(configPath);

      var pluginToRemove = rootConfig.Plugins.FirstOrDefault(p => p.StartsWith($"{pluginName}@", StringComparison.InvariantCultureIgnoreCase));

      if (string.IsNullOrEmpty(pluginToRemove))
      {
        _logger.LogError($"The plugin {pluginName} doesn't appear to be installed.");
        return;
      }

      // Drops all matching entries, not just the first one found above, and stores the result as a
      // list.
      rootConfig.Plugins = rootConfig.Plugins.Where(p => !p.StartsWith($"{pluginName}@", StringComparison.InvariantCultureIgnoreCase)).ToList();
      // The reported version comes from the first match only. Index 1 exists because the match
      // required "name@".
      var removedPluginVersion = pluginToRemove.Split('@')?[1];

      await _rootConfigurationManager
          .SaveRootConfiguration(rootConfig)
          .ConfigureAwait(false);

      _logger.LogConsoleInformation($"Successfully deleted version {removedPluginVersion} of plugin {pluginName}", ConsoleColor.Yellow);
    }

    /// <summary>
    /// The null-conditional call makes raising with no subscribers a no-op.
    /// </summary>
    private void OnPluginAdded(PluginAddedEventArgs args)
    {
      PluginAdded?.Invoke(args);
    }
  }
}
