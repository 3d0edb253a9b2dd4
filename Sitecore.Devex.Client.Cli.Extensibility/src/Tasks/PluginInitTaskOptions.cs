/*
 * Only Config is required. Version is optional, and Overwrite defaults to false.
 */
namespace Sitecore.Devex.Client.Cli.Extensibility.Tasks
{
  using Sitecore.DevEx.Client.Tasks;

  public class PluginInitTaskOptions : TaskOptionsBase
  {
    public string Version { get; set; }

    public bool Overwrite { get; set; }

    public string Config { get; set; }

    public override void Validate()
    {
      this.Require("Config");
    }
  }
}
