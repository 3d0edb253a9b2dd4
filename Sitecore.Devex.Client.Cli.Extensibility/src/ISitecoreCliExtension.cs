/*
 * Defines the contract a CLI extension implements: add configuration sources to a builder,
 * register services in a collection, and return the subcommands it builds from a service provider.
 */
namespace Sitecore.Devex.Client.Cli.Extensibility
{
  using System;
  using System.Collections.Generic;
  using Microsoft.Extensions.Configuration;
  using Microsoft.Extensions.DependencyInjection;
  using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;

  public interface ISitecoreCliExtension
  {
    void AddConfiguration(IConfigurationBuilder configBuilder);

    void AddServices(IServiceCollection serviceCollection);

    IEnumerable<ISubcommand> AddCommands(IServiceProvider container);
  }
}
