namespace Sitecore.DevEx.Serialization
{
  /// <summary>
  /// What a push may do to the destination's items of a tree spec or rule.
  /// </summary>
  public enum AllowedPushOperations
  {
    CreateUpdateAndDelete,
    CreateAndUpdate,
    CreateOnly,
    None
  }
}
