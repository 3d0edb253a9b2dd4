/*
 * Holds one publish status; ID is used for polling, and StateCode decides when polling stops.
 */
using System.Diagnostics.CodeAnalysis;

namespace Sitecore.DevEx.Publishing.Client.Publishing
{
    [ExcludeFromCodeCoverage]
    public class PublishingStatus
    {
        public string ID { get; set; }
        public long ProcessedCount { get; set; }
        public PublishingState StateCode { get; set; }
        public string StateName { get; set; }
    }
}
