/*
 * Keeps the serialized item files of filesystem subtrees in step with a sync. Initialize reads
 * every file under each subtree's folder into a per-subtree cache, and WriteItem and RemoveItem
 * then change the files on disk and the cache together. GetItems answers only from that cache, so
 * a subtree shows no items until Initialize has read it or a write has added to it. The cache is
 * locked while it changes, but WriteItem reads and writes files outside the lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Query
{
  /// <summary>
  /// The serialized files of filesystem subtrees: every file with the formatter's extension below
  /// a subtree's folder is one of its items, wherever it lies; new files go where the path provider
  /// says.
  /// </summary>
  public class FilesystemTreeDataStore : ITreeDataStore
  {
    /// <summary>
    /// Keyed by the subtree object that is passed in, so later calls find a list only when given a
    /// key equal to that one.
    /// </summary>
    private readonly Dictionary<TreeSpec, List<IFilesystemItemData>> _items = new Dictionary<TreeSpec, List<IFilesystemItemData>>();
    private readonly ILogger _logger;

    public FilesystemTreeDataStore(ISerializationFormatter formatter, ILoggerFactory loggerFactory)
    {
      Formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
      _logger = loggerFactory.CreateLogger<FilesystemTreeDataStore>();
    }

    public ISerializationFormatter Formatter { get; }

    public async Task<long> Initialize(IReadOnlyList<TreeSpec> subtrees, CancellationToken cancellationToken)
    {
      long count = 0;
      // Specs that are not FilesystemTreeSpec are skipped and add nothing to the count.
      foreach (var subtree in subtrees.OfType<FilesystemTreeSpec>())
      {
        var items = new List<IFilesystemItemData>();
        foreach (var file in GetFiles(subtree))
        {
          // Checked before each file is read. On cancellation, the list for the current subtree is
          // never stored.
          cancellationToken.ThrowIfCancellationRequested();
          items.Add(await ReadFile(file).ConfigureAwait(false));
        }

        lock (_items)
        {
          // Replaces any list stored for this subtree earlier.
          _items[subtree] = items;
        }

        count += items.Count;
      }

      return count;
    }

    public IReadOnlyList<IItemData> GetItems(TreeSpec subtree)
    {
      lock (_items)
      {
        return _items.TryGetValue(subtree, out var items) ? items.ToList<IItemData>() : new List<IItemData>();
      }
    }

    /// <summary>
    /// A missing folder gives no items instead of an error. Every file with the extension anywhere
    /// below the folder counts as an item, wherever it lies.
    /// </summary>
    public string[] GetFiles(FilesystemTreeSpec subtree) =>
      Directory.Exists(subtree.PhysicalPath) ? Directory.GetFiles(subtree.PhysicalPath, "*" + Formatter.Extension, SearchOption.AllDirectories) : new string[0];

    public async Task<IFilesystemItemData> ReadFile(string file)
    {
      using (var stream = File.OpenRead(file))
      {
        return await Formatter.ReadSerializedItem(stream, file).ConfigureAwait(false);
      }
    }

    public async Task WriteItem(IItemData item, IItemData existing, TreeSpec subtree, CancellationToken cancellationToken)
    {
      var spec = (FilesystemTreeSpec)subtree;
      // The new file is written before the cache changes. The old file goes only when its location
      // differs.
      var written = await WriteFile(item, spec, existing as IFilesystemItemData).ConfigureAwait(false);
      // True when the existing item's path differs from the new one, which covers a rename of the
      // last segment as well as a move.
      var moved = existing != null && existing.Path != item.Path;
      List<IFilesystemItemData> children;
      lock (_items)
      {
        var items = _items.TryGetValue(subtree, out var list) ? list : _items[subtree] = new List<IFilesystemItemData>();
        // Children are taken from the cache before the item's own entry is replaced, and only
        // direct children at depth 1 are taken; deeper items move when the recursion reaches their
        // parents.
        children = moved ? items.Where(i => TreeSpec.Depth(existing.Path, i.Path) == 1).ToList() : new List<IFilesystemItemData>();
        // Removing by ID before adding keeps one cached entry per item.
        items.RemoveAll(i => i.Id == item.Id);
        items.Add(written);
      }

      // The files of a moved or renamed item's children follow it, and theirs follow them.
      foreach (var child in children)
      {
        var copy = ItemData.CopyOf<ItemData>(child);
        // Swaps the old parent prefix for the new one. With an old path of /a/b, a new path of
        // /a/c and a child at /a/b/x, the substring is /x and the result is /a/c/x.
        copy.Path = ItemPath.FromPathString(item.Path.ToPathString() + child.Path.ToPathString().Substring(existing.Path.ToPathString().Length));
        // Passing the child as existing gets its old file deleted once the new one is written, and
        // its own children follow through the same recursion.
        await WriteItem(copy, child, subtree, cancellationToken).ConfigureAwait(false);
      }

      if (existing is IFilesystemItemData old && moved)
      {
        // The old file path without its extension is the folder where the children's files lay. It
        // is removed once no files remain below it.
        DeleteEmptyFolder(Path.ChangeExtension(old.PhysicalPath, null));
      }
    }

    public Task RemoveItem(IItemData item, TreeSpec subtree, CancellationToken cancellationToken)
    {
      lock (_items)
      {
        if (_items.TryGetValue(subtree, out var items))
        {
          // The item and every cached item below it lose their files and cache entries. The ToList
          // snapshot is needed because the list is changed inside the loop.
          foreach (var removed in items.Where(i => TreeSpec.Depth(item.Path, i.Path) != null).ToList())
          {
            DeleteFile(removed.PhysicalPath);
            items.Remove(removed);
          }
        }
      }

      // The passed item's own file is deleted as well, for the case where it was not cached, and
      // then its folder if that folder is empty.
      if (item is IFilesystemItemData file)
      {
        DeleteFile(file.PhysicalPath);
        DeleteEmptyFolder(Path.ChangeExtension(file.PhysicalPath, null));
      }

      return Task.CompletedTask;
    }

    /// <summary>
    /// Writes the item to its file and deletes the file it had before when that lay elsewhere.
    /// </summary>
    public async Task<IFilesystemItemData> WriteFile(IItemData item, FilesystemTreeSpec subtree, IFilesystemItemData existing)
    {
      var written = ItemData.CopyOf<FilesystemItemData>(item);
      // The location comes from the subtree's rules and the item's current path, not from where
      // the existing file lay.
      written.PhysicalPath = FilesystemPathProvider.GetPhysicalPath(subtree, item.Path, Formatter.Extension);
      Directory.CreateDirectory(Path.GetDirectoryName(written.PhysicalPath));
      // FileMode.Create overwrites a file that is already at this location.
      using (var stream = new FileStream(written.PhysicalPath, FileMode.Create, FileAccess.Write))
      {
        await Formatter.WriteSerializedItem(written, stream).ConfigureAwait(false);
      }

      // The old file is deleted only after the new one has been written, and only when the two
      // full paths differ under ordinal comparison.
      if (existing?.PhysicalPath != null && !string.Equals(Path.GetFullPath(existing.PhysicalPath), Path.GetFullPath(written.PhysicalPath), StringComparison.Ordinal))
      {
        DeleteFile(existing.PhysicalPath);
      }

      _logger.LogDebug($"Wrote {written.PhysicalPath}");
      return written;
    }

    public void DeleteFile(string path)
    {
      // A null or missing path is ignored, so deleting the same file twice does no harm.
      if (path != null && File.Exists(path))
      {
        File.Delete(path);
        _logger.LogDebug($"Deleted {path}");
      }
    }

    private static void DeleteEmptyFolder(string folder)
    {
      // The folder is deleted only when no file lies anywhere below it. Any empty subfolders go
      // with it through the recursive delete.
      if (Directory.Exists(folder) && !Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).Any())
      {
        Directory.Delete(folder, true);
      }
    }

    public override string ToString() => "Filesystem";
  }
}
