/*
 * Builds tree sync operations for several pairings of data stores: server and files, two servers,
 * files and a package, a package and a server, or files alone. All creators except the
 * single-subtree overload go through Create. Create walks the modules that have includes, asks the
 * module guard whether each may run, and builds one operation per allowed module with fresh stores
 * and a field filter. Server stores use a client from the injected factory, pointed at the
 * environment, with master as the default database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Core.Client.GraphQl;
using Sitecore.DevEx.Serialization.Client.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Query;
using Sitecore.DevEx.Serialization.Client.Datasources.Package;
using Sitecore.DevEx.Serialization.Client.Datasources.Sc;
using Sitecore.DevEx.Serialization.Client.Filtering;

namespace Sitecore.DevEx.Serialization.Client
{
  public interface ITreeSyncOperationFactory
  {
    TreeSyncOperationCollection CreateBetweenSitecoreAndFiles(EnvironmentConfiguration environment, SerializationModuleConfigurationCollection modules, SerializationRootConfiguration rootConfiguration, SyncDirection syncDirection, bool useDebugSignatures = false, bool cloneReferences = true);

    TreeSyncOperationCollection CreateBetweenSitecoreInstances(EnvironmentConfiguration source, EnvironmentConfiguration destination, SerializationModuleConfigurationCollection modules, SerializationRootConfiguration rootConfiguration);

    TreeSyncOperation CreateBetweenSitecoreInstances(EnvironmentConfiguration source, EnvironmentConfiguration destination, TreeSpec subtree, string sourceDatabase, string destinationDatabase, IFieldFilter fieldFilter);

    TreeSyncOperationCollection CreateBetweenFilesAndPackage(ItemPackage package, SerializationModuleConfigurationCollection modules, SerializationRootConfiguration rootConfiguration);

    TreeSyncOperationCollection CreateBetweenPackageAndSitecore(EnvironmentConfiguration environment, ItemPackage package, SerializationModuleConfigurationCollection modules, SerializationRootConfiguration rootConfiguration);

    TreeSyncOperationCollection CreateWithFilesOnly(SerializationModuleConfigurationCollection modules, SerializationRootConfiguration rootConfiguration);
  }

  /// <summary>
  /// One operation per module with items, named after the module, over the module's includes.
  /// </summary>
  public class TreeSyncOperationFactory : ITreeSyncOperationFactory
  {
    private readonly ISerializationFormatter _formatter;
    private readonly Func<ISitecoreApiClient> _apiClientFactory;
    private readonly IModuleGuard _moduleGuard;
    private readonly ILoggerFactory _loggerFactory;

    /// <summary>
    /// All four dependencies are required, so a null one fails construction immediately rather than
    /// on first use.
    /// </summary>
    public TreeSyncOperationFactory(ISerializationFormatter formatter, Func<ISitecoreApiClient> apiClientFactory, IModuleGuard moduleGuard, ILoggerFactory loggerFactory)
    {
      _formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
      _apiClientFactory = apiClientFactory ?? throw new ArgumentNullException(nameof(apiClientFactory));
      _moduleGuard = moduleGuard ?? throw new ArgumentNullException(nameof(moduleGuard));
      _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
    }

    /// <summary>
    /// Signatures and reference cloning belong to the server's own serialization and change
    /// nothing here.
    /// </summary>
    public TreeSyncOperationCollection CreateBetweenSitecoreAndFiles(EnvironmentConfiguration environment, SerializationModuleConfigurationCollection modules, SerializationRootConfiguration rootConfiguration, SyncDirection syncDirection, bool useDebugSignatures = false, bool cloneReferences = true)
    {
      // The direction goes to the module guard and also orders the pair. A pull reads the server
      // into files; any other direction reads files into the server.
      return Create(modules, rootConfiguration, syncDirection, () =>
      {
        // Both stores are created on every call of the factory, so each module's operation gets
        // its own file store and server store.
        ITreeDataStore files = Files(), server = Server(environment, null);
        return syncDirection == SyncDirection.Pull ? (server, files) : (files, server);
      });
    }

    public TreeSyncOperationCollection CreateBetweenSitecoreInstances(EnvironmentConfiguration source, EnvironmentConfiguration destination, SerializationModuleConfigurationCollection modules, SerializationRootConfiguration rootConfiguration)
    {
      return Create(modules, rootConfiguration, null, () => (Server(source, null), Server(destination, null)));
    }

    public TreeSyncOperation CreateBetweenSitecoreInstances(EnvironmentConfiguration source, EnvironmentConfiguration destination, TreeSpec subtree, string sourceDatabase, string destinationDatabase, IFieldFilter fieldFilter)
    {
      // Builds a single operation without consulting the module guard. It is named after the
      // subtree path and uses the caller's field filter, and a null database name falls back to
      // master in Server.
      return new TreeSyncOperation(subtree.Path.ToPathString(), Server(source, sourceDatabase), Server(destination, destinationDatabase), new[] { subtree }, fieldFilter, _loggerFactory);
    }

    public TreeSyncOperationCollection CreateBetweenFilesAndPackage(ItemPackage package, SerializationModuleConfigurationCollection modules, SerializationRootConfiguration rootConfiguration)
    {
      // No package store is created per module, so every operation shares the same package
      // instance as its destination.
      return Create(modules, rootConfiguration, null, () => (Files(), package));
    }

    public TreeSyncOperationCollection CreateBetweenPackageAndSitecore(EnvironmentConfiguration environment, ItemPackage package, SerializationModuleConfigurationCollection modules, SerializationRootConfiguration rootConfiguration)
    {
      // Installing a package is judged by the module guard as a push, with the package as source
      // and the server as destination.
      return Create(modules, rootConfiguration, SyncDirection.Push, () => (package, Server(environment, null)));
    }

    public TreeSyncOperationCollection CreateWithFilesOnly(SerializationModuleConfigurationCollection modules, SerializationRootConfiguration rootConfiguration)
    {
      return Create(modules, rootConfiguration, null, () =>
      {
        // Source and destination are the same object, which TreeSyncOperation.Initialize detects
        // by reference so it initializes the store once.
        var files = Files();
        return (files, files);
      });
    }

    private TreeSyncOperationCollection Create(SerializationModuleConfigurationCollection modules, SerializationRootConfiguration rootConfiguration, SyncDirection? direction, Func<(ITreeDataStore source, ITreeDataStore destination)> stores)
    {
      var logger = _loggerFactory.CreateLogger<TreeSyncOperationFactory>();
      var operations = new List<TreeSyncOperation>();
      // Modules with no includes produce no operation.
      foreach (var module in modules.Where(module => module.Items.Includes.Count > 0))
      {
        var guard = _moduleGuard.IsAllowed(module, direction);
        // A refused module is logged with the guard's message and skipped, so the collection can
        // hold fewer operations than there are modules.
        if (!guard.Success)
        {
          logger.LogInformation(guard.Message);
          continue;
        }

        var (source, destination) = stores();
        // The filter is built from this module alone plus the root configuration, so one module's
        // excluded fields do not affect another module's operation.
        var filter = new ConfigurationFieldFilter(new SerializationModuleConfigurationCollection(new[] { module }, _loggerFactory), rootConfiguration);
        // The module's includes become the operation's subtrees, and its namespace becomes the
        // operation's name.
        operations.Add(new TreeSyncOperation(module.Namespace, source, destination, module.Items.Includes.Cast<TreeSpec>().ToList(), filter, _loggerFactory));
      }

      return new TreeSyncOperationCollection(operations);
    }

    private ITreeDataStore Files() => new FilesystemTreeDataStore(_formatter, _loggerFactory);

    private ITreeDataStore Server(EnvironmentConfiguration environment, string database)
    {
      var client = _apiClientFactory();
      // The client from the factory is pointed at the environment before it is handed to the
      // store.
      client.Endpoint = environment;
      return new ScTreeDataStore(client, database ?? "master", _loggerFactory);
    }
  }
}
