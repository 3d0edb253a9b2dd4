/*
 * Describes a role predicate read from JSON module configuration as a domain plus a regular
 * expression, with validation and value equality. Equals and GetHashCode both go through ToString,
 * so two predicates are equal when their "domain\pattern" text matches ignoring case.
 */
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Sitecore.DevEx.Configuration;

namespace Sitecore.DevEx.Serialization.Models.Roles
{
  /// <summary>
  /// A domain and a pattern (a regular expression over the role name after the backslash).
  /// </summary>
  public interface IPredicateItem
  {
    string Domain { get; }

    string Pattern { get; }
  }

  public class RolePredicateItem : IPredicateItem
  {
    [JsonProperty("domain")]
    public string Domain { get; set; }

    [JsonProperty("pattern")]
    public string Pattern { get; set; }

    /// <summary>
    /// The module file that declared the predicate.
    /// </summary>
    [JsonIgnore]
    public string ModuleSourceIdentifier { get; set; }

    public void Validate()
    {
      if (string.IsNullOrWhiteSpace(Domain) || string.IsNullOrWhiteSpace(Pattern))
      {
        throw new InvalidConfigurationException($"Role predicate {this} needs both a domain and a pattern.");
      }

      try
      {
        // Building the Regex only checks its syntax and the instance is discarded. A bad pattern
        // raises ArgumentException, which is rethrown as a configuration error.
        _ = new Regex(Pattern);
      }
      catch (ArgumentException e)
      {
        throw new InvalidConfigurationException($"Role predicate {this} has an invalid pattern: {e.Message}", e);
      }
    }

    public override bool Equals(object obj) => obj is RolePredicateItem other && string.Equals(ToString(), other.ToString(), StringComparison.OrdinalIgnoreCase);

    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());

    public override string ToString() => Domain + "\\" + Pattern;
  }
}
