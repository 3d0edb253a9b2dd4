namespace Sitecore.DevEx.JsonSettings
{
  public interface IJsonConfigurationStrategyFactory<TSettings, TConverter>
  {
    /// <summary>
    /// Creates a new strategy instance, ready to prepare settings.
    /// </summary>
    IJsonConfigurationStrategy<TSettings, TConverter> Create<TStrategy>() where TStrategy : IJsonConfigurationStrategy<TSettings, TConverter>, new();
  }
}
