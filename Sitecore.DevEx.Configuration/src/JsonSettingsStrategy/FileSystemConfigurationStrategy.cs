/*
 * Builds JSON serializer settings for configuration files, with null values left out and output
 * indented. The base PrepareConfiguration runs first, but its return value is discarded; the
 * settings returned come from JsonSettingsProvider with these two options added.
 */
using Newtonsoft.Json;
using Sitecore.DevEx.JsonSettings;

namespace Sitecore.DevEx.Configuration.JsonSettingsStrategy
{
    /// <summary>
    /// Filesystem configuration strategy
    /// </summary>
    /// <seealso cref="Sitecore.DevEx.JsonSettings.DefaultConfigurationStrategy" />
    public class FilesystemConfigurationStrategy : DefaultConfigurationStrategy
    {
        /// <summary>
        /// Prepares the configuration.
        /// </summary>
        /// <returns></returns>
        public override JsonSerializerSettings PrepareConfiguration()
        {
            base.PrepareConfiguration();

            return JsonSettingsProvider
                .WithNullValueHandlingIgnore()
                .WithFormattingIndented()
                .BuildSettings();
        }
    }
}
