/*
 * User-level settings read and written with Newtonsoft.Json. Each DefaultValue attribute matches
 * its property initializer, so a new instance already holds the attribute's default.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Sitecore.DevEx.Configuration.Models
{
    public class Settings
    {
        /// <summary>
        /// Excluded from JSON, so only VersionComparisonEnabled is read from or written to the
        /// settings file.
        /// </summary>
        [Obsolete("Use VersionComparisonEnabled instead.")]
        [JsonIgnore]
        public bool VersionComparingEnabled { get; set; }

        [DefaultValue(true)]
        public bool TelemetryEnabled { get; set; } = true;
        [DefaultValue(true)]
        public bool CacheAuthenticationToken { get; set; } = true;
        [DefaultValue(true)]
        public bool VersionComparisonEnabled { get; set; } = true;

        [DefaultValue(5)]
        public int ApiClientTimeoutInMinutes { get; set; } = 5;
    }
}
