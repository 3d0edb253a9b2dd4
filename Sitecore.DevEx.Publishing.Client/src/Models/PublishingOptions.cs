/*
 * Holds the caller's choices for one publish request; the publish provider turns them into GraphQL
 * variables.
 */
using System.Collections.Generic;

namespace Sitecore.DevEx.Publishing.Client.Models
{
    public class PublishingOptions
    {
        public string PathToPublish { get; set; }
        public bool Republish { get; set; }
        public bool Related { get; set; }
        public bool SubItems { get; set; }
        public IEnumerable<string> LanguagesToPublish { get; set; }
        public IEnumerable<string> ItemIds { get; set; }
        public IEnumerable<string> Targets { get; set; }
        public PublishMode PublishMode { get; set; }
    }

    public enum PublishMode
    {
        SingleItem,
        MultiItems,
        /// <summary>
        /// Smart has the same value as MultiItems, so the two cannot be told apart and Smart
        /// selects the multi-item publish mutation.
        /// </summary>
        Smart = MultiItems
    }
}
