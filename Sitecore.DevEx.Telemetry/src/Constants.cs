/*
 * Holds the telemetry opt-in notice shown by the notification service. It is built with
 * Environment.NewLine, so line breaks match the platform.
 */
using System;

namespace Sitecore.DevEx.Telemetry
{
    public static class Constants
    {
        /// <summary>
        /// The text ends with two line breaks, separating it from the command output that follows.
        /// </summary>
        public static readonly string OptInMessage = $@"{Environment.NewLine}Telemetry{Environment.NewLine}---------{Environment.NewLine}Sitecore CLI collects usage data in order to help us improve your experience. The data is collected by Sitecore and not shared with the community.{Environment.NewLine}You can opt-out of telemetry by setting telemetryEnabled property to false in sitecore.json file.{Environment.NewLine}Read more about Sitecore CLI telemetry: https://docs.vendor.example/developers/developer-tools/command-line-interface.html{Environment.NewLine}{Environment.NewLine}";
    }
}
