/*
 * Describes one module: a namespace checked against a pattern, the names of referenced modules, a
 * source identifier, and any extra JSON properties, which are collected in Extensions.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sitecore.DevEx.Configuration.Models
{
  [DebuggerDisplay("{Namespace}")]
  public class ModuleConfiguration
  {
    private IList<string> _references;

    [JsonProperty("$schema")]
    public string Schema { get; set; } = "./.sitecore/schemas/ModuleConfiguration.schema.json";

    [JsonIgnore]
    public bool IsExternal { get; set; }

    /// <summary>
    /// Allows only letters, digits and . - $ { } ( ), so spaces or slashes fail validation.
    /// </summary>
    [RegularExpression("^[A-Za-z0-9\\.\\-\\$\\{\\}\\(\\)]+$")]
    [Required]
    public string Namespace { get; set; }

    public string Description { get; set; }

    public IList<string> References
    {
      // The empty default is an array, which is fixed-size when used as an IList.
      get => _references ?? (_references = new string[0]);
      set => _references = value;
    }

    [JsonProperty("source")]
    public string SourceIdentifier { get; set; }

    /// <summary>
    /// Unknown JSON properties land here, keyed case-insensitively, and are written back on
    /// serialization.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JToken> Extensions { get; } = new Dictionary<string, JToken>(System.StringComparer.InvariantCultureIgnoreCase);
  }
}
