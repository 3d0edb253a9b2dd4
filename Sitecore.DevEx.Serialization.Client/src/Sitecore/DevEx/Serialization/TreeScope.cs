namespace Sitecore.DevEx.Serialization
{
  /// <summary>
  /// Which items below a tree spec's path belong to it.
  /// </summary>
  public enum TreeScope
  {
    ItemAndDescendants,
    ItemAndChildren,
    SingleItem,
    DescendantsOnly,
    Ignored
  }
}
