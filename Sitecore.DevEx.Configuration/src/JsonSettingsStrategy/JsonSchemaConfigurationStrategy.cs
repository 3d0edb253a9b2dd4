/*
 * Builds JSON serializer settings in which enums are written as camel-case strings and read from
 * either strings or integer values. The base PrepareConfiguration runs first, and the settings
 * returned come from JsonSettingsProvider.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Sitecore.DevEx.JsonSettings;

namespace Sitecore.DevEx.Configuration.JsonSettingsStrategy
{
    /// <summary>
    /// Json Schema configuration strategy.
    /// </summary>
    /// <seealso cref="Sitecore.DevEx.JsonSettings.DefaultConfigurationStrategy" />
    public class JsonSchemaConfigurationStrategy : DefaultConfigurationStrategy
    {
        /// <summary>
        /// Prepares the configuration.
        /// </summary>
        public override JsonSerializerSettings PrepareConfiguration()
        {
            base.PrepareConfiguration();

            // For example, an enum member named ClientCredentials is written as
            // "clientCredentials". Because of allowIntegerValues, its numeric value is still
            // accepted when reading.
            return JsonSettingsProvider
                .WithConverters(
                    new List<JsonConverter>
                    {
                        new StringEnumConverter(new CamelCaseNamingStrategy(), allowIntegerValues: true),
                    },
                    true)
                .BuildSettings();
        }
    }
}
