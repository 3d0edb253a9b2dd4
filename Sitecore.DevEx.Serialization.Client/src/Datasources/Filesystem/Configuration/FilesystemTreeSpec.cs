using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Sitecore.DevEx.Configuration;

namespace Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration
{
  /// <summary>
  /// A module's include: a named subtree of one database serialized under PhysicalPath.
  /// </summary>
  public class FilesystemTreeSpec : TreeSpec
  {
    public string Name { get; set; }

    public string Database { get; set; } = "master";

    [JsonIgnore]
    public string PhysicalPath { get; set; }

    public int MaxRelativePathLength { get; set; }

    public new IList<FilesystemTreeSpecRule> Rules { get; set; }

    protected override IList<TreeSpecRule> GetRules() => (Rules ?? new List<FilesystemTreeSpecRule>()).Cast<TreeSpecRule>().ToList();

    public void Validate()
    {
      if (string.IsNullOrWhiteSpace(Name) || Name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
      {
        throw new InvalidConfigurationException($"Subtree {Path} needs a name that is a valid folder name, not '{Name}'.");
      }

      if (Path == null || base.Rules.Any(rule => rule?.Path == null))
      {
        throw new InvalidConfigurationException($"Subtree {Name} and each of its rules need a path.");
      }
    }
  }

  public class FilesystemTreeSpecRule : TreeSpecRule
  {
    /// <summary>
    /// A folder name that stands for the rule's path in the serialized file paths.
    /// </summary>
    public string Alias { get; set; }
  }
}
