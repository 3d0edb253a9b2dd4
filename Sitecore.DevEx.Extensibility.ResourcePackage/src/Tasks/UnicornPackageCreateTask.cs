/*
 * Creates resource packages straight from Unicorn-style YAML folders instead of module
 * configuration. For each --path it first treats the folder itself as an item root by reading its
 * first .yml file. When that gives no usable item, it searches subdirectories depth-first, and
 * every subdirectory whose first .yml parses to an item with a database becomes a subtree root
 * without being descended further. The roots are grouped by database and handed to the base class
 * with no field filter. Failures on one path are logged, and the remaining paths are still
 * processed.
 */
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Extensibility.ResourcePackage.Commands;
using Sitecore.DevEx.ResourcePackage.Client;
using Sitecore.DevEx.Serialization;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Extensibility.ResourcePackage.Tasks
{
    public class UnicornPackageCreateTask : PackageCreateTaskBase
    {
        /// <summary>
        /// Reads a serialized item from each candidate .yml file; RegisterExtension binds it to the
        /// YAML formatter.
        /// </summary>
        private readonly ISerializationFormatter _formatter;

        public UnicornPackageCreateTask(IResourcePackageTreeSyncOperationsFactory treeSyncOperationFactory,
            ILogger<UnicornPackageCreateTask> logger, 
            IResourceItemPackageFactory itemPackageFactory,
            ITreeSyncOperationExecutor treeSyncOperationExecutor,
            ISerializationFormatter formatter) 
            : base(itemPackageFactory, logger, treeSyncOperationFactory, treeSyncOperationExecutor)
        {
            _formatter = formatter;
        }

        public async Task Execute(UnicornPackageCreateArgs options)
        {
            options.Validate();
            var databaseSubtreeDictionary = await CreateDatabaseSubtreeDictionary(options.Config, options.Path);
            // The null field filter means no configuration-based field rules are applied to
            // Unicorn packages.
            await CreatePackageAsync(options, databaseSubtreeDictionary, null);
        }

        /// <summary>
        /// Paths are handled in the order given, and roots from all paths are merged into one
        /// dictionary, so items from several paths in the same database share one package.
        /// </summary>
        private async Task<Dictionary<string, List<FilesystemTreeSpec>>> CreateDatabaseSubtreeDictionary(string optionsConfig, List<string> paths)
        {
            var databaseSubtreeDictionary = new Dictionary<string, List<FilesystemTreeSpec>>();

            foreach (var path in paths)
            {
                try
                {
                    // When the given folder is itself a valid item root, its subfolders are not
                    // scanned. A .yml without a database returns false, so the subfolders are
                    // searched instead.
                    if (!await TrySetFileAsync(path, databaseSubtreeDictionary))
                    {
                        await SetFilesAsync(path, databaseSubtreeDictionary);
                    }
                }
                catch (Exception)
                {
                    Logger.LogError($"Error while getting any yml serialization from {path}");
                }
            }
            
            return databaseSubtreeDictionary;
        }

        /// <summary>
        /// Example: path/a has no .yml, so path/a's children are searched; path/b has a .yml for
        /// master, so it becomes a master root and its children are not visited.
        /// </summary>
        private async Task SetFilesAsync(string path, IDictionary<string, List<FilesystemTreeSpec>> databaseSubtreeDictionary)
        {
            foreach (var directory in Directory.GetDirectories(path))
            {
                var directoryData = await GetFileAsync(directory);
                if (directoryData == null)
                {
                    await SetFilesAsync(directory, databaseSubtreeDictionary);
                    continue;
                }
                // A folder whose item parsed but names no database is skipped entirely, including
                // its subfolders.
                if (string.IsNullOrEmpty(directoryData.Db))
                {
                    ShowNotValidItemMessage(directory);
                    continue;
                }
                SetDatabaseSubTree(databaseSubtreeDictionary, directoryData, directory);
            }
        }

        private async Task<bool> TrySetFileAsync(string path, IDictionary<string, List<FilesystemTreeSpec>> databaseSubtreeDictionary)
        {
            var data = await GetFileAsync(path);
            if (data == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(data.Db))
            {
                ShowNotValidItemMessage(path);
                return false;
            }

            SetDatabaseSubTree(databaseSubtreeDictionary, data, path);
            return true;
        }

        /// <summary>
        /// Path is the item path read from the YAML, PhysicalPath is the folder's absolute path,
        /// and Name is that folder's last segment; roots are appended in discovery order.
        /// </summary>
        private void SetDatabaseSubTree(IDictionary<string, List<FilesystemTreeSpec>> databaseSubtreeDictionary, IFilesystemItemData data, string directory)
        {
            var rootDatabase = data.Db;
            var rootPath = Path.GetFullPath(directory);
            var name = Path.GetFileName(rootPath);
            var scope = ResolveItemScope(rootPath);
            if (databaseSubtreeDictionary.ContainsKey(rootDatabase))
            {
                var trees = databaseSubtreeDictionary[rootDatabase];
                trees.Add(
                    new FilesystemTreeSpec
                    {
                        Path = data.Path,
                        PhysicalPath = rootPath,
                        Name = name ?? "",
                        Database = rootDatabase,
                        Scope = scope
                    }
                );
            }
            else
            {
                databaseSubtreeDictionary.Add(rootDatabase,
                    new List<FilesystemTreeSpec>()
                    {
                        new FilesystemTreeSpec
                        {
                            Path = data.Path,
                            PhysicalPath = rootPath,
                            Name = name ?? "",
                            Database = rootDatabase,
                            Scope = scope
                        }
                    });
            }
        }

        /// <summary>
        /// As written, the inner check only runs when the array is empty, so Any over it is false
        /// and the result is SingleItem. A folder with any subdirectory, with or without .yml
        /// files, gets ItemAndDescendants.
        /// </summary>
        private TreeScope ResolveItemScope(string rootPath)
        {
            TreeScope scope = TreeScope.ItemAndDescendants;
            var subDirectories = Directory.GetDirectories(rootPath);
            if (!subDirectories.Any())
            {
                var areNonDescendants = !subDirectories.Any(subDirectory => Directory.GetFiles(subDirectory, "*.yml").Any());
                if (areNonDescendants)
                {
                    scope = TreeScope.SingleItem;
                }
            }

            return scope;
        }

        /// <summary>
        /// Only the first file Directory.GetFiles lists is read. It returns null when the folder
        /// has no .yml or the file fails to parse. Parse failures are logged and swallowed, so
        /// callers treat them like a folder without an item, while a missing folder still throws
        /// from GetFiles.
        /// </summary>
        private async Task<IFilesystemItemData> GetFileAsync(string path)
        {
            IFilesystemItemData data = null;
            var file = Directory.GetFiles(path, "*.yml").FirstOrDefault();
            if (file != null)
            {
                try
                {
                    // Opened read-only with FileShare.Read, so other readers can open the file at
                    // the same time.
                    using (var stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        data = await _formatter.ReadSerializedItem(stream, file);
                    }
                }
                catch (Exception)
                {
                    ShowNotValidItemMessage(file);
                }
            }
            return data;
        }

        /// <summary>
        /// Logged through the verbose console channel in red, rather than as an error, because
        /// invalid folders are skipped, not fatal.
        /// </summary>
        private void ShowNotValidItemMessage(string file)
        {
            Logger.LogConsoleVerbose($"Error while getting item yml serialization from {file}", ConsoleColor.Red);
        }
    }
}
