namespace Sitecore.Devex.Client.Cli.Extensibility.Subcommands
{
  /// <summary>
  /// Marks a command a plugin hands to the command line; every implementation is also a Command.
  /// </summary>
  public interface ISubcommand
  {
  }
}
