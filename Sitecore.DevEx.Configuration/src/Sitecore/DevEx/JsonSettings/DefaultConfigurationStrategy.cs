using System;
using Newtonsoft.Json;

namespace Sitecore.DevEx.JsonSettings
{
  /// <summary>
  /// The plain settings. Derived strategies call the base first and then refine
  /// <see cref="JsonSettingsProvider"/>, which the base has just replaced by a fresh one.
  /// </summary>
  public class DefaultConfigurationStrategy : IJsonConfigurationStrategy<JsonSerializerSettings, JsonConverter>
  {
    /// <summary>
    /// Where each PrepareConfiguration takes its fresh provider from; the strategy factory points
    /// it at the registered provider.
    /// </summary>
    internal Func<IJsonSettingsProvider<JsonSerializerSettings, JsonConverter>> SettingsProviderFactory { get; set; } = () => new JsonSettingsProvider();

    protected IJsonSettingsProvider<JsonSerializerSettings, JsonConverter> JsonSettingsProvider { get; private set; }

    public virtual JsonSerializerSettings PrepareConfiguration()
    {
      JsonSettingsProvider = SettingsProviderFactory();
      return JsonSettingsProvider.BuildSettings();
    }
  }
}
