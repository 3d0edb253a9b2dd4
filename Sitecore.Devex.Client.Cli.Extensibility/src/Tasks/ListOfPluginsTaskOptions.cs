/*
 * Only the configuration path is required.
 */
namespace Sitecore.Devex.Client.Cli.Extensibility.Tasks
{
  using Sitecore.DevEx.Client.Tasks;

  public class ListOfPluginsTaskOptions : TaskOptionsBase
  {
    public string Config { get; set; }

    public override void Validate()
    {
      this.Require("Config");
    }
  }
}
