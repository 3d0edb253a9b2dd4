/*
 * Builds the tree sync operation that copies one database's items from their serialized files into
 * a ResourceItemPackage. The factory keeps the formatter and logger factory given to its
 * constructor and passes them on. Each call makes a new FilesystemTreeDataStore as the source and
 * uses the package as the destination, along with the given subtrees and field filter.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.ResourcePackage.Client.Package;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Query;
using Sitecore.DevEx.Serialization.Client.Filtering;

namespace Sitecore.DevEx.ResourcePackage.Client
{
    public interface IResourcePackageTreeSyncOperationsFactory
    {
        /// <summary>
        /// The database string becomes the operation's name, and the subtrees choose which
        /// serialized folders are read.
        /// </summary>
        TreeSyncOperation CreateBetweenFilesAndResourcePackage(ResourceItemPackage package, string database, List<FilesystemTreeSpec> subtrees, IFieldFilter fieldFilter);
    }

    /// <summary>
    /// One operation, named after the database, from the serialized files of its subtrees into the
    /// package; a null filter keeps every field.
    /// </summary>
    public class ResourcePackageTreeSyncOperationsFactory : IResourcePackageTreeSyncOperationsFactory
    {
        private readonly ISerializationFormatter _formatter;
        private readonly ILoggerFactory _loggerFactory;

        public ResourcePackageTreeSyncOperationsFactory(ISerializationFormatter formatter, ILoggerFactory loggerFactory)
        {
            _formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        public TreeSyncOperation CreateBetweenFilesAndResourcePackage(ResourceItemPackage package, string database, List<FilesystemTreeSpec> subtrees, IFieldFilter fieldFilter) =>
            new TreeSyncOperation(database, new FilesystemTreeDataStore(_formatter, _loggerFactory), package, subtrees, fieldFilter, _loggerFactory);
    }
}
