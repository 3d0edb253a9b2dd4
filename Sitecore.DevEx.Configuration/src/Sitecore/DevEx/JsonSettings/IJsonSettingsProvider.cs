using System.Collections.Generic;

namespace Sitecore.DevEx.JsonSettings
{
  /// <summary>
  /// Builds one settings object step by step; each step returns the provider.
  /// </summary>
  public interface IJsonSettingsProvider<TSettings, TConverter>
  {
    /// <summary>
    /// Adds the converters after those already present, or replaces them when
    /// <paramref name="append"/> is false.
    /// </summary>
    IJsonSettingsProvider<TSettings, TConverter> WithConverters(List<TConverter> converters, bool append);

    IJsonSettingsProvider<TSettings, TConverter> WithNullValueHandlingIgnore();

    IJsonSettingsProvider<TSettings, TConverter> WithFormattingIndented();

    TSettings BuildSettings();
  }
}
