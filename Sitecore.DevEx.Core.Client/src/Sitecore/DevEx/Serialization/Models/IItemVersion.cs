using System.Collections.Generic;

namespace Sitecore.DevEx.Serialization.Models
{
  /// <summary>
  /// The field values of one numbered version of an item in one language.
  /// </summary>
  public interface IItemVersion
  {
    string Language { get; }

    int VersionNumber { get; }

    IEnumerable<IItemFieldValue> Fields { get; }
  }
}
