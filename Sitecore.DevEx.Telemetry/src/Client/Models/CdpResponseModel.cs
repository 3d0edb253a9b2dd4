/*
 * Browser id response shape; the JSON field ref maps to BrowserId.
 */
using System.Text.Json.Serialization;

namespace Sitecore.DevEx.Telemetry.Client.Models
{
    internal class CdpResponseModel
    {
        public string Status { get; set; }

        [JsonPropertyName("ref")]
        public string BrowserId { get; set; }
    }
}
