/*
 * Options for listing environments; validation requires only the config path.
 */
namespace Sitecore.DevEx.Client.Tasks.Environment
{
  public class GetEnvironmentsTaskOptions : TaskOptionsBase
  {
    public string Config { get; set; }

    public override void Validate()
    {
      Require(nameof(Config));
    }
  }
}
