/*
 * Options for printing the current environment; only the config path is required.
 */
using System;
using Sitecore.DevEx.Configuration;

namespace Sitecore.DevEx.Client.Tasks.Environment
{
  public class CurrentEnvironmentTaskOptions : TaskOptionsBase
  {
    public string Config { get; set; }

    public override void Validate()
    {
      Require(nameof(Config));
    }
  }
}
