namespace Sitecore.DevEx.JsonSettings
{
  /// <summary>
  /// Prepares the serializer settings for one use (files, schemas, GraphQL replies).
  /// </summary>
  public interface IJsonConfigurationStrategy<TSettings, TConverter>
  {
    /// <summary>
    /// Builds a new settings object.
    /// </summary>
    TSettings PrepareConfiguration();
  }
}
