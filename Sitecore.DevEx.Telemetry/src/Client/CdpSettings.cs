/*
 * Settings bound from the CDP configuration file: endpoints, identifiers and timeouts.
 */
using System;

namespace Sitecore.DevEx.Telemetry.Client
{
    public class CdpSettings
    {
        public string Pos { get; set; }

        public string ClientKey { get; set; }

        public Uri EventCdpUrl { get; set; }

        public Uri BrowserIdCdpUrl { get; set; }

        /// <summary>
        /// Seconds; becomes the HttpClient timeout for browser id requests.
        /// </summary>
        public int RequestTimeout { get; set; }

        /// <summary>
        /// Seconds that must pass since the last browser id request before another is made.
        /// </summary>
        public int RetryTimeout { get; set; }
    }
}
