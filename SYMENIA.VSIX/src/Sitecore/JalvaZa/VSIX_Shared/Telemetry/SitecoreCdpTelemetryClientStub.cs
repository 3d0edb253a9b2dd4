/*
 * Implements ITelemetryClient without recording anything: Track and TrackException ignore every
 * argument, including the cancellation token, and return an already completed task holding true.
 */
namespace Sitecore.JalvaZa.VSIX_Shared.Telemetry
{
  using System.Collections.Generic;
  using System.Threading;
  using System.Threading.Tasks;
  using Sitecore.DevEx.Telemetry.Client.Abstractions;

  internal class SitecoreCdpTelemetryClientStub : ITelemetryClient
  {
    public Task<bool> Track(string type, Dictionary<string, object>? additionalData = null, CancellationToken cancellationToken = default)
    {
      return Task.FromResult(true);
    }

    public Task<bool> TrackException(string operationName, string exceptionMessage, Dictionary<string, object?>? additionalData = null, CancellationToken cancellationToken = default)
    {
      return Task.FromResult(true);
    }
  }
}
