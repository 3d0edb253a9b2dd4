using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SYMENIA.VSIX.Configuration.Models
{
    /// <summary>
    /// The Sitecore Instance Configuration Module's raw / JSON.NET deserialization model.
    /// </summary>
    public class RawInstanceConfigurationModule
    {
		/// <summary>
		/// JSON Schema identifier
		/// </summary>
		[JsonProperty("$schema")]
        public string Schema { get; set; }

		/// <summary>
		/// Namespace
		/// </summary>
		[Required]
		[RegularExpression("^[A-Za-z0-9\\.\\-\\$\\{\\}\\(\\)]+$")]
        public string Namespace { get; set; }

		/// <summary>
		/// Module description
		/// </summary>
		public string Description { get; set; }

		private IList<string> _references;

		/// <summary>
		/// Project references
		/// </summary>
		public IList<string> References 
		{
			// Never returns null: a missing or null value reads back as an empty fixed-size array,
			// so callers can enumerate without a null check. Adding to that empty array throws, so
			// assign a new list instead.
			get { return _references ?? Array.Empty<string>(); }
			set { _references = value; }
		}

		/// <summary>
		/// SnC tree source identifier, the sync source name for the add-on in reference to the backing tree.
		/// </summary>
		[JsonProperty("source")]
        public string SourceIdentifier { get; set; }

        private IList<string> _resources;

		/// <summary>
		/// Resource directories
		/// </summary>
		public IList<string> Resources
		{
			// Same rule as References: an empty read-only array stands in for null.
			get { return _resources ?? Array.Empty<string>(); }
			set { _resources = value; }
		}

		/// <summary>
		/// Extensions / unhandled properties as an intermediate JToken blob
		/// </summary>
		[JsonExtensionData]
        public Dictionary<string, JToken> Extensions { get; } = new Dictionary<string, JToken>(StringComparer.InvariantCultureIgnoreCase);
    }
}
