/*
 * Holds the package-writing steps shared by the config-driven and Unicorn create tasks.
 * CreatePackageAsync works through the database-to-subtrees map one entry at a time. For each
 * database it asks the factory for a fresh package file, builds a tree sync operation that pulls
 * the filesystem subtrees into that package, runs it, saves the package and records timing and
 * node counts. Once every database is done, it logs a report of all results. Each package is
 * disposed before the next database starts.
 */
using System;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Extensibility.ResourcePackage.Models;
using Sitecore.DevEx.ResourcePackage.Client;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Filtering;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Sitecore.DevEx.Client.Logging;

namespace Sitecore.DevEx.Extensibility.ResourcePackage.Tasks
{
    public class PackageCreateTaskBase
    {
        private readonly IResourceItemPackageFactory _itemPackageFactory;
        private readonly IResourcePackageTreeSyncOperationsFactory _treeSyncOperationFactory;
        private readonly ITreeSyncOperationExecutor _treeSyncOperationExecutor;

        /// <summary>
        /// Protected so the derived tasks log through the same typed logger that was handed to this
        /// constructor.
        /// </summary>
        protected readonly ILogger Logger;

        public PackageCreateTaskBase(IResourceItemPackageFactory itemPackageFactory, ILogger logger, IResourcePackageTreeSyncOperationsFactory treeSyncOperationFactory, ITreeSyncOperationExecutor treeSyncOperationExecutor)
        {
            _itemPackageFactory = itemPackageFactory;
            Logger = logger;
            _treeSyncOperationFactory = treeSyncOperationFactory;
            _treeSyncOperationExecutor = treeSyncOperationExecutor;
        }

        /// <summary>
        /// fieldFilter may be null; the Unicorn task passes null. An empty dictionary writes no
        /// packages and logs only the report header.
        /// </summary>
        protected async Task CreatePackageAsync(PackageCreateTaskOptionsBase options,
            Dictionary<string, List<FilesystemTreeSpec>> databaseSubtreeDictionary,
            IFieldFilter fieldFilter)
        {
            var createdPackageResults = new List<RecoursePackageCreatedResult>();
            foreach (var db in databaseSubtreeDictionary)
            {
                var databaseName = db.Key;
                var dbSubtrees = db.Value;
                // The timer spans package creation, the sync and the save; ElapsedMilliseconds is
                // captured into the result before Stop, so stopping afterwards changes nothing
                // reported.
                var outerStopwatch = Stopwatch.StartNew();
                // GetItemPackage can throw when the target file exists and Overwrite is false.
                // Packages for databases processed earlier are already saved by then, and no
                // report is logged.
                using (var package = _itemPackageFactory.GetItemPackage(options, databaseName))
                {
                    var treeSyncOperation = _treeSyncOperationFactory.CreateBetweenFilesAndResourcePackage(
                        package,
                        databaseName,
                        dbSubtrees,
                        fieldFilter);

                    // Item1 of the returned tuple is used below as the count of nodes processed.
                    var result = await _treeSyncOperationExecutor.ExecuteTreeSyncOperation(
                            treeSyncOperation,
                            false,
                            false,
                            SyncDirection.Pull,
                            options.CancellationToken
                        )
                        .ConfigureAwait(false);

                    // Save reports success as a bool rather than throwing, so a failed save is
                    // recorded and the loop moves on to the next database.
                    var packageResult = package.Save();

                    createdPackageResults.Add(new RecoursePackageCreatedResult(){
                        DataBase = databaseName,
                        Name = package.Name,
                        Directory = package.Directory,
                        NodesProcessed = result.Item1,
                        ElapsedMilliseconds = outerStopwatch.ElapsedMilliseconds,
                        Seccess = packageResult
                    });

                    outerStopwatch.Stop();
                }

            }

            ShowLogInformation(createdPackageResults);
        }

        /// <summary>
        /// Successful packages get a cyan console line plus verbose timing; failures are logged as
        /// critical and are not rethrown.
        /// </summary>
        private void ShowLogInformation(List<RecoursePackageCreatedResult> createdPackageResults)
        {
            Logger.LogConsoleInformation("________________________________________________Resource Packages Report________________________________________________", ConsoleColor.Cyan);
            foreach (var result in createdPackageResults)
            {
                if (result.Seccess)
                {
                    Logger.LogConsoleInformation(
                        $"Created resource package {result.Name} of {result.DataBase.ToUpper()} database in {result.Directory} directory", ConsoleColor.Cyan);
                    Logger.LogConsoleVerbose(string.Empty);
                    // Math.Max(1, …) avoids division by zero: 1500 ms over 300 nodes prints 5.0
                    // ms/node, while 40 ms with 0 nodes prints 40.0 ms/node.
                    Logger.LogConsoleVerbose(
                        $"Creation time: {result.ElapsedMilliseconds}ms ({result.NodesProcessed} items; {(double)result.ElapsedMilliseconds / Math.Max(1, result.NodesProcessed):F1}ms/node)");
                }
                else
                {
                    Logger.LogCritical($"Error during the creation of resource package {result.Name} of {result.DataBase.ToUpper()} database");
                }
            }
        }
    }
}
