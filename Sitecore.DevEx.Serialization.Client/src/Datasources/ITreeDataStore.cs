using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Serialization.Client.Datasources
{
  /// <summary>
  /// Where items are read from and written to: the serialized files, a server or a package.
  /// </summary>
  public interface ITreeDataStore
  {
    /// <summary>
    /// Loads the items of the subtrees and returns how many there are.
    /// </summary>
    Task<long> Initialize(IReadOnlyList<TreeSpec> subtrees, CancellationToken cancellationToken);

    /// <summary>
    /// The loaded items within the subtree's path and scope (its rules are not applied), in no
    /// particular order.
    /// </summary>
    IReadOnlyList<IItemData> GetItems(TreeSpec subtree);

    /// <summary>
    /// Creates the item or replaces the stored one (existing, null when there is none).
    /// </summary>
    Task WriteItem(IItemData item, IItemData existing, TreeSpec subtree, CancellationToken cancellationToken);

    /// <summary>
    /// Removes the item with its descendants.
    /// </summary>
    Task RemoveItem(IItemData item, TreeSpec subtree, CancellationToken cancellationToken);
  }
}
