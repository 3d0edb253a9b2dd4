/*
 * Validates the serialized files of each subtree and, when fix is set, repairs them.
 * ValidateSubtrees folds each subtree's result with &=, so every subtree is still checked after
 * one fails. A subtree's items come either from the store's loaded items or from reading every
 * file again. Duplicate ids are settled first; then items are walked from the shortest path to the
 * longest, so a parent's fate is decided before its children's. Each fault goes through Report,
 * which logs it and, with fix, runs the mend and counts the fault as settled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Query;
using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Validation
{
  /// <summary>
  /// Checks the serialized files of subtrees: each must be readable, hold an item of the subtree
  /// whose id no other file has, lie where the path provider puts it, and have its parent in the
  /// subtree with the parent's id. With fix, what can be mended is: the duplicate or orphan is
  /// deleted, the misplaced file moved, the parent id set. An unreadable file needs a person.
  /// </summary>
  public class FilesystemValidator
  {
    private readonly ILogger _logger;

    public FilesystemValidator(ILoggerFactory loggerFactory)
    {
      _logger = loggerFactory.CreateLogger<FilesystemValidator>();
    }

    public async Task<bool> ValidateSubtrees(List<FilesystemTreeSpec> subtrees, FilesystemTreeDataStore dataStore, bool fix, bool trustDataStoreCache, CancellationToken cancellationToken)
    {
      bool valid = true;
      foreach (var subtree in subtrees)
      {
        valid &= await ValidateSubtree(subtree, dataStore, fix, trustDataStoreCache, cancellationToken).ConfigureAwait(false);
      }

      return valid;
    }

    private async Task<bool> ValidateSubtree(FilesystemTreeSpec subtree, FilesystemTreeDataStore dataStore, bool fix, bool trustDataStoreCache, CancellationToken cancellationToken)
    {
      bool valid = true;
      var items = new List<IFilesystemItemData>();
      // With trustDataStoreCache no file is read, so an unreadable file is never reported on this
      // path.
      if (trustDataStoreCache)
      {
        items.AddRange(dataStore.GetItems(subtree).Cast<IFilesystemItemData>());
      }
      else
      {
        foreach (var file in dataStore.GetFiles(subtree))
        {
          // Checked before each read, so a cancel stops the scan between files with
          // OperationCanceledException rather than returning a partial result.
          cancellationToken.ThrowIfCancellationRequested();
          try
          {
            items.Add(await dataStore.ReadFile(file).ConfigureAwait(false));
          }
          catch (Exception ex) when (ex is Formatting.Yaml.YamlFormatException || ex is IOException)
          {
            // Only YAML format and IO errors are caught. The file stays out of items, so it takes
            // no part in the later checks, and it marks the subtree invalid even with fix, because
            // Report is not used.
            _logger.LogError($"[{subtree.Name}] Unreadable file: {ex.Message} MANUAL FIX: correct the file, or delete it and pull a fresh copy.");
            valid = false;
          }
        }
      }

      // Duplicate ids: the file at the expected place (else the first) stays.
      foreach (var group in items.GroupBy(i => i.Id).Where(g => g.Count() > 1).ToList())
      {
        // Example: id A at the expected x/Home.yml and again at y/Home.yml keeps x/Home.yml. When
        // neither lies at the expected place, the first by ordinal PhysicalPath stays, so the
        // choice does not depend on read order.
        var keep = group.FirstOrDefault(i => IsExpectedPlace(subtree, i, dataStore)) ?? group.OrderBy(i => i.PhysicalPath, StringComparer.Ordinal).First();
        foreach (var duplicate in group.Where(i => i != keep))
        {
          valid &= Report(fix, $"[{subtree.Name}] Item {group.Key} is serialized twice: {duplicate.PhysicalPath} and {keep.PhysicalPath}.", () => dataStore.DeleteFile(duplicate.PhysicalPath));
          // Removed even without fix, so the later checks see one file per id.
          items.Remove(duplicate);
        }
      }

      // Of several files with the same item path only the first is kept here; the lookup only
      // answers whether a parent path is serialized and which id it holds.
      var byPath = items.GroupBy(i => i.Path).ToDictionary(g => g.Key, g => g.First());
      // ToList copies, so items can be removed inside the loop. Because of the shortest-first
      // order, an orphan parent is dropped from byPath before its children are seen, and they are
      // reported as orphans too.
      foreach (var item in items.OrderBy(i => i.Path.ToPathString().Length).ToList())
      {
        // Null when the item lies outside the subtree's path; 0 for the subtree root, whose parent
        // need not be serialized.
        int? depth = TreeSpec.Depth(subtree.Path, item.Path);
        var parentPath = ParentOf(item.Path);
        if (depth == null || (depth > 0 && !byPath.ContainsKey(parentPath)))
        {
          valid &= Report(fix, $"[{subtree.Name}] Orphan: {item.PhysicalPath} holds {item.Path}, whose parent is not serialized in {subtree.Path}.", () => dataStore.DeleteFile(item.PhysicalPath));
          items.Remove(item);
          byPath.Remove(item.Path);
          continue;
        }

        var mended = item;
        // Only reached when the parent path is in byPath, so the indexer cannot throw.
        if (depth > 0 && byPath[parentPath].Id != item.ParentId)
        {
          valid &= Report(fix, $"[{subtree.Name}] {item.Path} names parent {item.ParentId} but its parent path holds {byPath[parentPath].Id}.", () =>
          {
            var copy = ItemData.CopyOf<ItemData>(item);
            copy.ParentId = byPath[parentPath].Id;
            // WriteFile is awaited synchronously inside the Action, with the original as the
            // existing copy. Its result replaces mended, so the place check below sees the
            // rewritten file; without fix, mended is still the original item.
            mended = dataStore.WriteFile(copy, subtree, item).GetAwaiter().GetResult();
          });
        }

        if (!IsExpectedPlace(subtree, mended, dataStore))
        {
          valid &= Report(fix, $"[{subtree.Name}] {mended.PhysicalPath} holds {mended.Path}, which belongs in {FilesystemPathProvider.GetPhysicalPath(subtree, mended.Path, dataStore.Formatter.Extension)}.",
            () => dataStore.WriteFile(mended, subtree, mended).GetAwaiter().GetResult());
        }
      }

      return valid;
    }

    /// <summary>
    /// Returns false when the fault is only logged and true once the mend has run; an exception
    /// from mend propagates out of ValidateSubtree.
    /// </summary>
    private bool Report(bool fix, string fault, Action mend)
    {
      _logger.LogError(fault);
      if (!fix)
      {
        return false;
      }

      mend();
      _logger.LogWarning("  Fixed.");
      return true;
    }

    /// <summary>
    /// GetFullPath makes relative and absolute forms of one file compare equal. The comparison is
    /// ordinal, so a difference only in letter case counts as misplaced.
    /// </summary>
    private static bool IsExpectedPlace(FilesystemTreeSpec subtree, IFilesystemItemData item, FilesystemTreeDataStore dataStore) =>
      string.Equals(Path.GetFullPath(item.PhysicalPath), Path.GetFullPath(FilesystemPathProvider.GetPhysicalPath(subtree, item.Path, dataStore.Formatter.Extension)), StringComparison.Ordinal);

    /// <summary>
    /// Cuts at the last '/': /sitecore/content/Home gives /sitecore/content.
    /// </summary>
    private static ItemPath ParentOf(ItemPath path)
    {
      string text = path.ToPathString();
      return ItemPath.FromPathString(text.Substring(0, Math.Max(0, text.LastIndexOf('/'))));
    }
  }
}
