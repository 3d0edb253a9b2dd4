/*
 * Both the configuration path and the plugin name are required.
 */
namespace Sitecore.Devex.Client.Cli.Extensibility.Tasks
{
  using Sitecore.DevEx.Client.Tasks;

  public class RemovePluginTaskOptions : TaskOptionsBase
  {
    public string Config { get; set; }

    public string Name { get; set; }

    public override void Validate()
    {
      this.Require("Config");
      this.Require("Name");
    }
  }
}
