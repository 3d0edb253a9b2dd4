/*
 * Shows the opt-in notice once per cache file by recording in the dictionary cache that it was
 * displayed.
 */
using System;
using Sitecore.DevEx.Telemetry.Cache;

namespace Sitecore.DevEx.Telemetry.Services
{
    internal class TelemetryNotificationService : ITelemetryNotificationService
    {
        private readonly IDictionaryCache _dictionaryCache;
        private const string _telemetryOptInMessageShowedKey = "telemetryOptInMessageShowed";

        public TelemetryNotificationService(IDictionaryCache dictionaryCache)
        {
            _dictionaryCache = dictionaryCache;
        }

        public void TelemetryEnabledNotification(Action<string> notifyAction)
        {
            _dictionaryCache.TryGetValue(_telemetryOptInMessageShowedKey, out var isNotificationMessageDisplayed);
            // A missing key gives null, which does not parse, so the notice is shown and "true" is
            // stored. Any stored value that parses as a boolean, even "false", suppresses the
            // notice.
            var isParsed = bool.TryParse(isNotificationMessageDisplayed, out _);

            if (!isParsed)
            {
                notifyAction.Invoke(Constants.OptInMessage);
                _dictionaryCache.CreateEntry(_telemetryOptInMessageShowedKey, "true");
            }
        }
    }
}
