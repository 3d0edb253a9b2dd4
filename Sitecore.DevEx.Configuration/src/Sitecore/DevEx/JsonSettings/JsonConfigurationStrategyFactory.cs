using System;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Sitecore.DevEx.JsonSettings
{
  public class JsonConfigurationStrategyFactory : IJsonConfigurationStrategyFactory<JsonSerializerSettings, JsonConverter>
  {
    private readonly Func<IJsonSettingsProvider<JsonSerializerSettings, JsonConverter>> _settingsProviderFactory;

    /// <summary>
    /// Strategies get a new <see cref="JsonSettingsProvider"/> each time.
    /// </summary>
    public JsonConfigurationStrategyFactory()
    {
      _settingsProviderFactory = () => new JsonSettingsProvider();
    }

    /// <summary>
    /// Strategies take their provider from the container, so the provider must be registered as
    /// transient.
    /// </summary>
    public JsonConfigurationStrategyFactory(IServiceProvider serviceProvider)
    {
      _settingsProviderFactory = () => serviceProvider.GetRequiredService<IJsonSettingsProvider<JsonSerializerSettings, JsonConverter>>();
    }

    public IJsonConfigurationStrategy<JsonSerializerSettings, JsonConverter> Create<TStrategy>() where TStrategy : IJsonConfigurationStrategy<JsonSerializerSettings, JsonConverter>, new()
    {
      var strategy = new TStrategy();
      if (strategy is DefaultConfigurationStrategy defaultStrategy)
        defaultStrategy.SettingsProviderFactory = _settingsProviderFactory;
      return strategy;
    }
  }
}
