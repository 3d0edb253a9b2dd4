/*
 * Contract for reporting telemetry. Callers pass an event type, or an operation's exception
 * details, plus optional extra data, and receive a success flag.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Telemetry.Client.Abstractions
{
    public interface ITelemetryClient
    {
        Task<bool> Track(string type, Dictionary<string, object> additionalData = null, CancellationToken cancellationToken = default);

        Task<bool> TrackException(string operationName, string exceptionMessage, Dictionary<string, object> additionalData = null, CancellationToken cancellationToken = default);
    }
}
