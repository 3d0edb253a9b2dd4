/*
 * Sends telemetry events to a CDP endpoint as GET requests whose query string carries a client key
 * and a JSON message. Every event needs a browser id. TryGetBrowserId takes it from the shared
 * dictionary cache or, failing that, fetches it through RequestBrowserId, which stores it back in
 * the cache. The cache also keeps the time of the last id request, so with a readable timestamp id
 * requests are not repeated within RetryTimeout seconds. Track returns false whenever no id is
 * available, and TrackException routes exception details through Track.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Sitecore.DevEx.Telemetry.Cache;
using Sitecore.DevEx.Telemetry.Client.Abstractions;
using Sitecore.DevEx.Telemetry.Client.Models;

namespace Sitecore.DevEx.Telemetry.Client
{
    internal class SitecoreCdpTelemetryClient : ITelemetryClient
    {
        /// <summary>
        /// Cache keys shared with the file-backed dictionary; once stored, the browser id is reused
        /// by every later event.
        /// </summary>
        private const string _browserIdKey = "browserId";
        private const string _lastRequestTimeKey = "lastRequestTime";

        private readonly IHttpClientFactory _httpClientFactory;
        private readonly CdpSettings _cdpSettings;
        private readonly IDictionaryCache _dictionaryCache;
        private readonly string _channel;

        public SitecoreCdpTelemetryClient(IHttpClientFactory httpClientFactory, IDictionaryCache dictionaryCache, CdpSettings cdpSettings, string channel)
        {
            _httpClientFactory = httpClientFactory;
            _channel = channel;
            _cdpSettings = cdpSettings;
            _dictionaryCache = dictionaryCache;
        }

        /// <summary>
        /// Returns false without sending anything when no browser id is available. Otherwise it
        /// builds and sends the event and reports true, unless building fails or the send fails
        /// inside the wait window.
        /// </summary>
        public async Task<bool> Track(string type, Dictionary<string, object> additionalData = null, CancellationToken cancellationToken = default)
        {
            var (success, browserId) = await TryGetBrowserId(cancellationToken);

            if (!success)
            {
                return false;
            }

            try
            {
                // Extra data is nested under ext only when non-empty, so an empty dictionary
                // yields no ext field.
                var eventData = new Dictionary<string, object>
                {
                    { "channel", _channel },
                    { "type", type },
                    { "pos", _cdpSettings.Pos },
                    { "browser_id", browserId },
                };

                if (additionalData != null && additionalData.Any())
                {
                    eventData.Add("ext", additionalData);
                }

                var eventDataString = JsonSerializer.Serialize(eventData);

                // The event JSON travels in the message query parameter, next to the client key.
                var request = new HttpRequestMessage(
                        HttpMethod.Get,
                        $"{_cdpSettings.EventCdpUrl}?client_key={_cdpSettings.ClientKey}&message={eventDataString}"
                    );

                // The send below runs on the thread pool, and Wait(1000) blocks for at most one
                // second. If the request is still running, the method moves on and returns true. A
                // failure or cancellation within that second makes Wait throw into the catch,
                // which returns false.
                var httpClient = _httpClientFactory.CreateClient();

                // Do not await the task containing cdp request to avoid delaying termination of CLI commands on completion.
                _ = Task.Run(async () => await httpClient.SendAsync(request, cancellationToken), cancellationToken).Wait(1000);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public async Task<bool> TrackException(string operationName, string exceptionMessage, Dictionary<string, object> additionalData = null, CancellationToken cancellationToken = default)
        {
            var data = new Dictionary<string, object>
            {
                { "operationName", operationName },
                { "exceptionMessage", exceptionMessage },
            };

            // Caller entries are copied over the two fixed fields, so a key named operationName in
            // additionalData replaces the given one. The merged dictionary is never empty, so
            // Track always sends it as ext.
            foreach (var entry in additionalData ?? new Dictionary<string, object>()) data[entry.Key] = entry.Value;

            return await Track("exception", data, cancellationToken);
        }

        /// <summary>
        /// Chooses between a cache hit, a throttled refusal and a fresh request. Example with
        /// RetryTimeout 60: no cached id and a timestamp 30 s old gives (false, "") with no network
        /// call, while a timestamp 90 s old triggers a new request.
        /// </summary>
        private async Task<(bool Success, string BrowserId)> TryGetBrowserId(CancellationToken cancellationToken = default)
        {
            if (_dictionaryCache.TryGetValue(_browserIdKey, out var browserId))
            {
                return (true, browserId);
            }

            if (_dictionaryCache.TryGetValue(_lastRequestTimeKey, out var lastRequestTime))
            {
                // An unreadable timestamp leaves 0, so the elapsed time counts from year 1 and a
                // new request is made.
                _ = long.TryParse(lastRequestTime, out var lastRequestTimeLong);

                // Ticks are 100 ns units of local time; the difference is converted to seconds
                // before comparing with RetryTimeout.
                if (TimeSpan.FromTicks(DateTime.Now.Ticks - lastRequestTimeLong).TotalSeconds > _cdpSettings.RetryTimeout)
                {
                    var id = await RequestBrowserId(cancellationToken);
                    return (!string.IsNullOrWhiteSpace(id), id);
                }
            }
            else
            {
                var id = await RequestBrowserId(cancellationToken);
                return (!string.IsNullOrWhiteSpace(id), id);
            }

            // Reached only when a timestamp exists and is too recent for another attempt.
            return (false, string.Empty);
        }

        /// <summary>
        /// Returns the id from the response's ref field, or an empty string on any exception,
        /// timeout or blank id. Only a non-blank id is cached.
        /// </summary>
        private async Task<string> RequestBrowserId(CancellationToken cancellationToken)
        {
            string result = string.Empty;
            try
            {
                // The doubled braces in the interpolated string produce a literal {} as the
                // message, an empty JSON object.
                var browserIdRequest = new HttpRequestMessage(
                    HttpMethod.Get,
                    $"{_cdpSettings.BrowserIdCdpUrl}?client_key={_cdpSettings.ClientKey}&message={{}}"
                );

                var httpClient = _httpClientFactory.CreateClient();
                // RequestTimeout is applied in seconds; exceeding it throws, and the catch turns
                // that into an empty result.
                httpClient.Timeout = TimeSpan.FromSeconds(_cdpSettings.RequestTimeout);

                // The attempt time is stored before sending, so a failed or hanging request still
                // starts the RetryTimeout wait for the next call.
                _dictionaryCache.CreateEntry(_lastRequestTimeKey, DateTime.Now.Ticks.ToString());
                var response = await httpClient.SendAsync(browserIdRequest, cancellationToken);
                var browserIdResponse = await response.Content.ReadFromJsonAsync<CdpResponseModel>(null, cancellationToken);

                if (browserIdResponse != null && !string.IsNullOrWhiteSpace(browserIdResponse.BrowserId))
                {
                    _dictionaryCache.CreateEntry(_browserIdKey, browserIdResponse.BrowserId);
                    result = browserIdResponse.BrowserId;
                }

                return result;
            }
            catch
            {
                return result;
            }
        }
    }
}
