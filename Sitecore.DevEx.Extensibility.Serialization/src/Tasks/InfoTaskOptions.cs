/*
 * Carries the info command's options: ValidateOptions requires Config, and Include and Exclude
 * come from the base class.
 */
namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
  using Sitecore.DevEx.Client.Tasks;

  public class InfoTaskOptions : TaskOptionsExpressionsBase
  {
    public InfoTaskOptions() : base(null)
    {
    }

    public string Config { get; set; }

    public override void ValidateOptions()
    {
      base.Require(nameof(this.Config));
    }
  }
}
