/*
 * Contract for showing the telemetry notice through a caller-supplied output action.
 */
using System;

namespace Sitecore.DevEx.Telemetry.Services
{
    internal interface ITelemetryNotificationService
    {
        void TelemetryEnabledNotification(Action<string> notifyAction);
    }
}
