using System;
using System.Diagnostics;

namespace SYMENIA.VSIX.Telemetry
{
    public enum EventIDs
    {
        SYMENIAModuleExplorer,
        SYMENIABuildProject
    }

    /// <summary>
    /// A usage event of the extension; the time is taken when it is created.
    /// </summary>
    public class Event
    {
        public EventIDs EventID { get; set; }

        public DateTime Time { get; } = DateTime.UtcNow;
    }

    /// <summary>
    /// Records the extension's usage events in the trace output.
    /// </summary>
    public static class EventManager
    {
        public static void AddEvent(Event telemetryEvent)
        {
            Trace.WriteLine($"{telemetryEvent.Time:O} telemetry event {telemetryEvent.EventID}", "SYMENIA");
        }
    }
}
