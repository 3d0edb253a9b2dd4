using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Serialization.Client.Query
{
  /// <summary>
  /// An item as a data store holds it.
  /// </summary>
  public interface IItemTreeNode
  {
    IItemData Value { get; }
  }

  public class ItemTreeNode : IItemTreeNode
  {
    public ItemTreeNode(IItemData value)
    {
      Value = value;
    }

    public IItemData Value { get; }
  }
}
