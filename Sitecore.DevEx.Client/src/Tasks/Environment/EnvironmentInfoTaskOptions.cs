/*
 * Options for the info report; Config is required, and EnvironmentName may be left null.
 */
namespace Sitecore.DevEx.Client.Tasks.Environment
{
  public class EnvironmentInfoTaskOptions : TaskOptionsBase
  {
    public string Config { get; set; }
    public string EnvironmentName { get; set; }

    public override void Validate()
    {
      Require(nameof(Config));
    }
  }
}
