/*
 * Flags that select the log level; Trace takes precedence over Verbose.
 */
namespace Sitecore.Devex.Client.Cli.Extensibility.Subcommands
{
  public interface IVerbosityArgs
  {
    bool Verbose { get; set; }

    bool Trace { get; set; }
  }
}
