/*
 * Serializes and converts JSON with settings that a strategy builds anew on each call. The public
 * constructor binds the default strategy, and Configure returns a new serializer bound to another
 * strategy type from the same factory. Conversion and indented output both begin by calling
 * GetSettings.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sitecore.DevEx.JsonSettings
{
  /// <summary>
  /// Newtonsoft serializer. Each call prepares its settings through a strategy instance of its
  /// own, so one serializer may be used from several threads.
  /// </summary>
  public class Serializer : ISerializer<JsonSerializerSettings, JsonConverter>
  {
    private readonly IJsonConfigurationStrategyFactory<JsonSerializerSettings, JsonConverter> _strategyFactory;
    /// <summary>
    /// Builds a new strategy on each call, so no settings object is shared between calls or
    /// threads.
    /// </summary>
    private readonly Func<IJsonConfigurationStrategy<JsonSerializerSettings, JsonConverter>> _createStrategy;

    public Serializer(IJsonConfigurationStrategyFactory<JsonSerializerSettings, JsonConverter> strategyFactory)
      : this(strategyFactory, () => strategyFactory.Create<DefaultConfigurationStrategy>())
    {
    }

    private Serializer(
      IJsonConfigurationStrategyFactory<JsonSerializerSettings, JsonConverter> strategyFactory,
      Func<IJsonConfigurationStrategy<JsonSerializerSettings, JsonConverter>> createStrategy)
    {
      _strategyFactory = strategyFactory ?? throw new ArgumentNullException(nameof(strategyFactory));
      _createStrategy = createStrategy;
    }

    public ISerializer<JsonSerializerSettings, JsonConverter> Configure<TStrategy>() where TStrategy : IJsonConfigurationStrategy<JsonSerializerSettings, JsonConverter>, new()
      => new Serializer(_strategyFactory, () => _strategyFactory.Create<TStrategy>());

    public JsonSerializerSettings GetSettings() => _createStrategy().PrepareConfiguration();

    public T ConvertToObject<T>(string token, object data)
    {
      if (data == null)
        return default;
      JsonSerializer serializer = JsonSerializer.Create(GetSettings());
      // A token is used as it is; any other value is first turned into a token with the same
      // serializer, so its converters and naming apply before the path is selected.
      JToken root = data as JToken ?? JToken.FromObject(data, serializer);
      JToken selected = string.IsNullOrEmpty(token) ? root : root.SelectToken(token);
      // For example, token "items[0]" on {"items":[null]} selects a Null token and gives default
      // instead of converting it.
      return selected == null || selected.Type == JTokenType.Null ? default : selected.ToObject<T>(serializer);
    }

    public string SerializeIndentedFormatting(object value)
    {
      JsonSerializerSettings settings = GetSettings();
      settings.Formatting = Formatting.Indented;
      return JsonConvert.SerializeObject(value, settings);
    }
  }
}
