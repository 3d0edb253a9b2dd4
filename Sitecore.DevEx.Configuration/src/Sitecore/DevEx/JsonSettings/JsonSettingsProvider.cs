using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Sitecore.DevEx.JsonSettings
{
  /// <summary>
  /// Starts from camelCase member names (dictionary keys, such as environment names, are kept as
  /// they are) and builds one settings object; use a new provider for each settings object.
  /// </summary>
  public class JsonSettingsProvider : IJsonSettingsProvider<JsonSerializerSettings, JsonConverter>
  {
    // The resolver caches contracts and is safe to share between threads and settings objects.
    private static readonly IContractResolver _contractResolver = new DefaultContractResolver
    {
      NamingStrategy = new CamelCaseNamingStrategy()
    };

    private readonly JsonSerializerSettings _settings = new JsonSerializerSettings
    {
      ContractResolver = _contractResolver
    };

    public IJsonSettingsProvider<JsonSerializerSettings, JsonConverter> WithConverters(List<JsonConverter> converters, bool append)
    {
      if (!append)
        _settings.Converters.Clear();
      foreach (JsonConverter converter in converters)
        _settings.Converters.Add(converter);
      return this;
    }

    public IJsonSettingsProvider<JsonSerializerSettings, JsonConverter> WithNullValueHandlingIgnore()
    {
      _settings.NullValueHandling = NullValueHandling.Ignore;
      return this;
    }

    public IJsonSettingsProvider<JsonSerializerSettings, JsonConverter> WithFormattingIndented()
    {
      _settings.Formatting = Formatting.Indented;
      return this;
    }

    public JsonSerializerSettings BuildSettings() => _settings;
  }
}
