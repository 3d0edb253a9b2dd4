/*
 * Options for init; Validate requires RootDirectory to be set and to name an existing directory.
 */
using System.IO;
using System.Threading;
using Sitecore.DevEx.Configuration;

namespace Sitecore.DevEx.Client.Tasks.Init
{
  public class InitTaskOptions : TaskOptionsBase
  {
    public string RootDirectory { get; set; }
    public CancellationToken CancellationToken { get; set; }

    public override void Validate()
    {
      Require(nameof(RootDirectory));

      // The directory is checked, not created, so init only fills an existing root.
      if (Directory.Exists(RootDirectory) == false)
      {
        throw new InvalidConfigurationException($"Directory {RootDirectory} did not exist.");
      }
    }
  }
}
