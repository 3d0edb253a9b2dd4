namespace Sitecore.DevEx.Client.Tasks.Environment
{
  /// <summary>
  /// Options for switching the default environment. Both the config path and the environment name
  /// are required.
  /// </summary>
  public class SetEnvironmentTaskOptions : TaskOptionsBase
  {
    public string Config { get; set; }
    public string EnvironmentName { get; set; }

    public override void Validate()
    {
      Require(nameof(Config));
      Require(nameof(EnvironmentName));
    }
  }
}
