/*
 * Only Config and Name are required; Version may be left unset.
 */
namespace Sitecore.Devex.Client.Cli.Extensibility.Tasks
{
  using Sitecore.DevEx.Client.Tasks;

  public class AddPluginTaskOptions : TaskOptionsBase
  {
    public string Config { get; set; }

    public string Name { get; set; }

    public string Version { get; set; }

    public override void Validate()
    {
      this.Require("Config");
      this.Require("Name");
    }
  }
}
