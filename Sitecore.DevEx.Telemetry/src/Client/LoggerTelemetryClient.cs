/*
 * Writes telemetry as indented JSON to the logging pipeline at a fixed level instead of sending it
 * anywhere. Track builds a type field plus optional additionalData. TrackException folds the
 * exception details into that additional data under the type exception.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Telemetry.Client.Abstractions;

namespace Sitecore.DevEx.Telemetry.Client
{
    internal class LoggerTelemetryClient : ITelemetryClient
    {
        private readonly ILogger _logger;
        private readonly LogLevel _logLevel;

        public LoggerTelemetryClient(ILoggerFactory loggerFactory, LogLevel logLevel)
        {
            _logger = loggerFactory.CreateLogger<LoggerTelemetryClient>();
            _logLevel = logLevel;
        }

        public Task<bool> Track(string type, Dictionary<string, object> additionalData = null, CancellationToken cancellationToken = default)
        {
            var data = new Dictionary<string, object>
            {
                { "type", type },
            };

            // Null or empty extra data leaves the additionalData field out.
            if (additionalData != null && additionalData.Any())
            {
                data.Add("additionalData", additionalData);
            }

            // The scope labels the entry for providers that display scopes, and the method always
            // reports true.
            using (_logger.BeginScope("Telemetry Info"))
            {
                _logger.Log(_logLevel, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
            }

            return Task.FromResult(true);
        }

        public Task<bool> TrackException(string operationName, string exceptionMessage, Dictionary<string, object> additionalData = null, CancellationToken cancellationToken = default)
        {
            var data = new Dictionary<string, object>
            {
                { "operationName", operationName },
                { "exceptionMessage", exceptionMessage },
            };

            // Caller entries overwrite the fixed fields on duplicate keys. Example: ("sync",
            // "boom", {"a": 1}) logs type exception with additionalData holding operationName,
            // exceptionMessage and a.
            foreach (var entry in additionalData ?? new Dictionary<string, object>()) data[entry.Key] = entry.Value;

            return Track("exception", data, cancellationToken);
        }
    }
}
