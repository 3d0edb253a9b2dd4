/*
 * Loads the module files for a root configuration and fills in the filesystem details each include
 * needs. The glob resolver reads modules relative to the folder of the root configuration file.
 * Each include then gets its PhysicalPath under the module's serialization folder and, where
 * unset, the root's default maximum path length. The filled modules are wrapped in a collection,
 * which picks the include/exclude subset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration.ModuleConfiguration;

namespace Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration
{
  public interface ISerializationModuleConfigurationManager
  {
    Task<SerializationModuleConfigurationCollection> ReadSerializationConfiguration(RootConfiguration rootConfiguration, IModuleGlobResolver moduleGlobResolver, IEnumerable<string> include = null, IEnumerable<string> exclude = null);
  }

  /// <summary>
  /// Reads the module files that sitecore.json's module globs find, places each include's files
  /// under the module's serialization folder, and returns the chosen modules in dependency order.
  /// </summary>
  public class FilesystemSerializationModuleConfigurationManager : ISerializationModuleConfigurationManager
  {
    private readonly ILoggerFactory _loggerFactory;

    public FilesystemSerializationModuleConfigurationManager(ILoggerFactory loggerFactory)
    {
      _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
    }

    public async Task<SerializationModuleConfigurationCollection> ReadSerializationConfiguration(RootConfiguration rootConfiguration, IModuleGlobResolver moduleGlobResolver, IEnumerable<string> include = null, IEnumerable<string> exclude = null)
    {
      var modules = await moduleGlobResolver.ReadModules<SerializationModuleConfiguration>(
        Path.GetDirectoryName(rootConfiguration.PhysicalPath),
        rootConfiguration.Modules,
        ModuleFileSettings.Create()).ConfigureAwait(false);

      var serialization = rootConfiguration.Serialization;
      foreach (var module in modules)
      {
        // The folder is relative to the module file's own folder. It is the module's Items.Path
        // when given, and otherwise the root default. For example, a module at
        // proj/a/x.module.json with no Items.Path and a default of "items" gets proj/a/items.
        var folder = Path.Combine(Path.GetDirectoryName(module.SourceIdentifier), module.Items?.Path ?? serialization.DefaultModuleRelativeSerializationPath);
        // A module with no Items, or with no Includes, contributes no specs to fill.
        foreach (var spec in module.Items?.Includes ?? new List<FilesystemTreeSpec>())
        {
          // A null Name makes Path.Combine return the module folder itself.
          spec.PhysicalPath = Path.Combine(folder, spec.Name ?? string.Empty);
          // Zero or a negative value counts as unset and is replaced by the root default.
          if (spec.MaxRelativePathLength <= 0)
          {
            spec.MaxRelativePathLength = serialization.DefaultMaxRelativeItemPathLength;
          }
        }
      }

      return new SerializationModuleConfigurationCollection(modules, _loggerFactory).CreateSubset(include, exclude);
    }
  }
}
