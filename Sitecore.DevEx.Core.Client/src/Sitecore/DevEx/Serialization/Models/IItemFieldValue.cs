using System;

namespace Sitecore.DevEx.Serialization.Models
{
  /// <summary>
  /// One field value of an item; FieldId identifies the field, NameHint is only a label.
  /// </summary>
  public interface IItemFieldValue
  {
    Guid FieldId { get; }

    string NameHint { get; }

    string Value { get; }

    /// <summary>
    /// Null when the value is not stored as a blob.
    /// </summary>
    Guid? BlobId { get; }
  }
}
