namespace Sitecore.DevEx.JsonSettings
{
  /// <summary>
  /// Serializes and converts JSON with the settings a configuration strategy prepares.
  /// </summary>
  public interface ISerializer<TSettings, TConverter>
  {
    /// <summary>
    /// Returns a serializer that uses <typeparamref name="TStrategy"/>; this instance is unchanged.
    /// </summary>
    ISerializer<TSettings, TConverter> Configure<TStrategy>() where TStrategy : IJsonConfigurationStrategy<TSettings, TConverter>, new();

    /// <summary>
    /// Converts the token selected from <paramref name="data"/> (a JSON path; null or empty takes
    /// the whole value) into <typeparamref name="T"/>; a missing or null token gives default.
    /// </summary>
    T ConvertToObject<T>(string token, object data);

    string SerializeIndentedFormatting(object value);

    /// <summary>
    /// Returns a new settings object on every call, so callers may add converters to it.
    /// </summary>
    TSettings GetSettings();
  }
}
