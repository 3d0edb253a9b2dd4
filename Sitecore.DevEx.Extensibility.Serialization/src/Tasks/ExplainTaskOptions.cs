/*
 * Options for the explain task: Validate requires a config and an item path starting with a slash,
 * and sets the database to master when none is given.
 */
using System;
using Sitecore.DevEx.Client.Tasks;

namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
  public class ExplainTaskOptions : TaskOptionsBase
  {
    public string Config { get; set; }
    public string Path { get; set; }
    public string Database { get; set; }

    public override void Validate()
    {
      Require("Config");
      ValidatePath();
      Default(nameof(Database), "master");
    }

    private void ValidatePath()
    {
      Require(nameof(Path));
      // The check is ordinal: "/sitecore/content" passes, "sitecore/content" throws.
      if (!Path.StartsWith("/", StringComparison.Ordinal))
      {
        throw new TaskValidationException($"Item path \"{Path}\" did not start with /.");
      }
    }
  }
}
