/*
 * Mutable, list-backed implementations of the item model interfaces for building and copying items
 * in memory. Each class exposes concrete lists for editing and returns the same lists as
 * enumerables through explicit interface members. ItemData also takes an item's name from its path
 * and makes a filtered deep copy of any IItemData.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sitecore.DevEx.Serialization.Models
{
  public class ItemData : IItemData
  {
    public Guid Id { get; set; }

    public Guid ParentId { get; set; }

    public ItemPath Path { get; set; }

    public string Db { get; set; }

    public Guid TemplateId { get; set; }

    public List<ItemFieldValue> SharedFields { get; set; } = new List<ItemFieldValue>();

    public List<ItemLanguage> UnversionedFields { get; set; } = new List<ItemLanguage>();

    public List<ItemVersion> Versions { get; set; } = new List<ItemVersion>();

    IEnumerable<IItemFieldValue> IItemData.SharedFields => SharedFields;

    IEnumerable<IItemLanguage> IItemData.UnversionedFields => UnversionedFields;

    IEnumerable<IItemVersion> IItemData.Versions => Versions;

    /// <summary>
    /// The last segment of the path.
    /// </summary>
    public static string NameOf(IItemMetadata item)
    {
      string path = item.Path.ToPathString();
      // LastIndexOf returns -1 when there is no slash, so the whole path is returned.
      // "/sitecore/content/Home" gives "Home", and a path ending in a slash gives an empty name.
      return path.Substring(path.LastIndexOf('/') + 1);
    }

    /// <summary>
    /// A copy of any item, keeping only the fields the filter lets through.
    /// </summary>
    public static T CopyOf<T>(IItemData item, Func<IItemFieldValue, bool> keepField = null) where T : ItemData, new()
    {
      // Without a filter, every field is kept.
      keepField ??= _ => true;
      return new T
      {
        Id = item.Id,
        ParentId = item.ParentId,
        Path = item.Path,
        Db = item.Db,
        TemplateId = item.TemplateId,
        SharedFields = CopyFields(item.SharedFields, keepField),
        UnversionedFields = (item.UnversionedFields ?? Enumerable.Empty<IItemLanguage>())
          .Select(l => new ItemLanguage { Language = l.Language, Fields = CopyFields(l.Fields, keepField) }).ToList(),
        Versions = (item.Versions ?? Enumerable.Empty<IItemVersion>())
          .Select(v => new ItemVersion { Language = v.Language, VersionNumber = v.VersionNumber, Fields = CopyFields(v.Fields, keepField) }).ToList()
      };
    }

    private static List<ItemFieldValue> CopyFields(IEnumerable<IItemFieldValue> fields, Func<IItemFieldValue, bool> keepField)
    {
      // Each kept field becomes a new ItemFieldValue, so editing the copy's field objects does not
      // touch the source's. A null field list gives an empty list.
      return (fields ?? Enumerable.Empty<IItemFieldValue>()).Where(keepField)
        .Select(f => new ItemFieldValue { FieldId = f.FieldId, NameHint = f.NameHint, Value = f.Value, BlobId = f.BlobId }).ToList();
    }
  }

  public class ItemFieldValue : IItemFieldValue
  {
    public Guid FieldId { get; set; }

    public string NameHint { get; set; }

    public string Value { get; set; }

    public Guid? BlobId { get; set; }
  }

  public class ItemLanguage : IItemLanguage
  {
    public string Language { get; set; }

    public List<ItemFieldValue> Fields { get; set; } = new List<ItemFieldValue>();

    IEnumerable<IItemFieldValue> IItemLanguage.Fields => Fields;
  }

  public class ItemVersion : IItemVersion
  {
    public string Language { get; set; }

    public int VersionNumber { get; set; }

    public List<ItemFieldValue> Fields { get; set; } = new List<ItemFieldValue>();

    IEnumerable<IItemFieldValue> IItemVersion.Fields => Fields;
  }
}
