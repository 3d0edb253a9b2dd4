using System;
using System.Collections.Generic;

namespace Sitecore.DevEx.Serialization.Models
{
  /// <summary>
  /// Where an item stands in the content tree.
  /// </summary>
  public interface IItemMetadata
  {
    Guid Id { get; }

    Guid ParentId { get; }

    ItemPath Path { get; }
  }

  /// <summary>
  /// An item with its template and all its field values: shared, per language and per version.
  /// </summary>
  public interface IItemData : IItemMetadata
  {
    string Db { get; }

    Guid TemplateId { get; }

    IEnumerable<IItemFieldValue> SharedFields { get; }

    IEnumerable<IItemLanguage> UnversionedFields { get; }

    IEnumerable<IItemVersion> Versions { get; }
  }
}
