/*
 * Collects items in memory, keyed by ID, as the destination side of a tree sync, and writes them
 * out as a zip archive of serialized item files. WriteItem and RemoveItem change only the
 * dictionary, and nothing reaches disk until Save is called, so Save must come after the sync has
 * finished. Subtree membership is decided by TreeSpec.Depth on item paths, so GetItems, Initialize
 * and RemoveItem each scan every held item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Datasources;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.ResourcePackage.Client.Package
{
    /// <summary>
    /// The resource item package of one database, a destination store that the sync's item commands
    /// fill. Save writes it as a zip file holding each item as one serialized file
    /// (&lt;id&gt;.yml: id, parent, template, path, database and every field), which the same
    /// formatter reads back.
    /// </summary>
    public class ResourceItemPackage : ITreeDataStore, IDisposable
    {
        private readonly FileInfo _file;
        private readonly ISerializationFormatter _formatter;
        /// <summary>
        /// One entry per item ID, so writing an item whose ID is already held replaces it and a
        /// moved item keeps no copy under its old path.
        /// </summary>
        private readonly Dictionary<Guid, IItemData> _items = new Dictionary<Guid, IItemData>();

        public ResourceItemPackage(FileInfo file, ISerializationFormatter formatter)
        {
            _file = file ?? throw new ArgumentNullException(nameof(file));
            _formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
        }

        public string Name => _file.Name;

        public DirectoryInfo Directory => _file.Directory;

        /// <summary>
        /// False when the file cannot be written, for example because it exists already.
        /// </summary>
        public bool Save()
        {
            try
            {
                // ZipArchiveMode.Create builds a new archive and fails with an IOException when
                // the file already exists, which the catch below turns into false.
                using (var zip = ZipFile.Open(_file.FullName, ZipArchiveMode.Create))
                {
                    // Ordinal ordering by path gives the same entry order for the same items on
                    // every save and puts a parent before its descendants, e.g. /sitecore/a before
                    // /sitecore/a/b.
                    foreach (var item in _items.Values.OrderBy(i => i.Path.ToPathString(), StringComparer.Ordinal))
                    {
                        using (var stream = zip.CreateEntry($"{item.Id:D}{_formatter.Extension}").Open())
                        {
                            // Save is synchronous, so the formatter's task is waited on here; each
                            // entry stream is closed before the next entry is created, since an
                            // archive in Create mode writes one entry at a time.
                            _formatter.WriteSerializedItem(item, stream).GetAwaiter().GetResult();
                        }
                    }
                }

                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Nothing is loaded: the count is of items already held inside each subtree, and an item
        /// inside two overlapping subtrees is counted once per subtree.
        /// </summary>
        public Task<long> Initialize(IReadOnlyList<TreeSpec> subtrees, CancellationToken cancellationToken) =>
            Task.FromResult((long)subtrees.Sum(subtree => GetItems(subtree).Count));

        public IReadOnlyList<IItemData> GetItems(TreeSpec subtree) =>
            _items.Values.Where(i => TreeSpec.Depth(subtree.Path, i.Path) != null).ToList();

        public Task WriteItem(IItemData item, IItemData existing, TreeSpec subtree, CancellationToken cancellationToken)
        {
            // Db is set on the CopyOf result rather than on the caller's item: a
            // FilesystemTreeSpec's Database wins, and for any other spec the item's own Db is
            // kept.
            var copy = ItemData.CopyOf<ItemData>(item);
            copy.Db = (subtree as FilesystemTreeSpec)?.Database ?? item.Db;
            _items[item.Id] = copy;
            return Task.CompletedTask;
        }

        public Task RemoveItem(IItemData item, TreeSpec subtree, CancellationToken cancellationToken)
        {
            // The ToList snapshot is needed because removing from a Dictionary while enumerating
            // its Values would throw.
            foreach (var removed in _items.Values.Where(i => TreeSpec.Depth(item.Path, i.Path) != null).ToList())
            {
                _items.Remove(removed.Id);
            }

            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }

        public override string ToString() => _file.Name;
    }
}
