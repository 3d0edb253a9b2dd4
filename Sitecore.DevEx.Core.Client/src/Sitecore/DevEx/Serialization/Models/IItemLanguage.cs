using System.Collections.Generic;

namespace Sitecore.DevEx.Serialization.Models
{
  /// <summary>
  /// The unversioned field values of an item in one language.
  /// </summary>
  public interface IItemLanguage
  {
    string Language { get; }

    IEnumerable<IItemFieldValue> Fields { get; }
  }
}
