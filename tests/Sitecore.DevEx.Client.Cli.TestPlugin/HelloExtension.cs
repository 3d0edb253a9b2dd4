/*
 * A minimal CLI extension used as the test plugin. It adds no configuration and no services, and
 * it contributes a single "hello" subcommand whose handler writes one fixed line. The tests pack
 * its DLL into a feed package and expect that line after installing it.
 */
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.CommandLine.Invocation;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.Devex.Client.Cli.Extensibility;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;

namespace Sitecore.DevEx.Client.Cli.TestPlugin
{
    /// <summary>
    /// Adds a "hello" command that prints "Hello from the plugin".
    /// </summary>
    public class HelloExtension : ISitecoreCliExtension
    {
        public void AddConfiguration(IConfigurationBuilder configBuilder)
        {
        }

        public void AddServices(IServiceCollection serviceCollection)
        {
        }

        public IEnumerable<ISubcommand> AddCommands(IServiceProvider container)
        {
            yield return new HelloCommand();
        }

        private class HelloCommand : Command, ISubcommand
        {
            public HelloCommand() : base("hello", "Says hello")
            {
                // The handler writes to Console.Out as it stands when the command runs, so output
                // that a caller redirected with Console.SetOut captures the line.
                Handler = CommandHandler.Create(() => Console.Out.WriteLine("Hello from the plugin"));
            }
        }
    }
}
