/*
 * Plugs the serialization commands into the Sitecore CLI: AddServices registers the serialization,
 * role serialization and publishing services plus each command class and the tree sync executor as
 * singletons, and AddCommands later resolves those commands from the built container and assembles
 * one command tree. Registration therefore has to happen before AddCommands, and every command
 * resolved in CreateSerializationCommand needs a matching AddSingleton call or GetRequiredService
 * throws.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.Devex.Client.Cli.Extensibility;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using Sitecore.DevEx.Extensibility.Serialization.Commands;
using Sitecore.DevEx.Client;
using Sitecore.DevEx.Publishing.Client;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Roles.Client;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Sitecore.DevEx.Extensibility.Serialization
{
    public class RegisterExtension : ISitecoreCliExtension
    {
        public IEnumerable<ISubcommand> AddCommands(IServiceProvider container)
        {
            return new[]
            {
                CreateSerializationCommand(container),
            };
        }

        /// <summary>
        /// Adds no configuration sources; the builder is left unchanged.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void AddConfiguration(IConfigurationBuilder configBuilder)
        {
        }

        public void AddServices(IServiceCollection serviceCollection)
        {
            // Singleton registration gives one instance of each command per container, so the tree
            // built in CreateSerializationCommand reuses those same instances.
            serviceCollection
               .AddSerialization()
               .AddRoleSerialization()
               .AddPublishing()
               .AddSingleton<InfoCommand>()
               .AddSingleton<ExplainCommand>()
               .AddSingleton<PullCommand>()
               .AddSingleton<PushCommand>()
               .AddSingleton<DiffCommand>()
               .AddSingleton<WatchCommand>()
               .AddSingleton<ValidateCommand>()
               .AddSingleton<PackageCreateCommand>()
               .AddSingleton<PackageInstallCommand>()
               .AddSingleton<Tasks.TreeSyncOperationExecutor>();
        }

        private static ISubcommand CreateSerializationCommand(IServiceProvider container)
        {
            // Builds the nested 'package' group (alias 'pkg') from the create and install
            // commands; it is added as the last child of the serialization command below.
            var packageCommand = new System.CommandLine.Command("package", "Create or install packages of serialized items")
            {
                container.GetRequiredService<PackageCreateCommand>(),
                container.GetRequiredService<PackageInstallCommand>()
            };

            packageCommand.AddAlias("pkg");

            // Each resolved command becomes a child through the collection initializer; together
            // with the aliases, 'ser pkg' reaches the same group as 'serialization package'.
            var serializationCommand = new SerializationCommand("serialization", "Item serialization commands")
            {
                container.GetRequiredService<InfoCommand>(),
                container.GetRequiredService<ExplainCommand>(),
                container.GetRequiredService<PullCommand>(),
                container.GetRequiredService<PushCommand>(),
                container.GetRequiredService<DiffCommand>(),
                container.GetRequiredService<ValidateCommand>(),
                container.GetRequiredService<WatchCommand>(),
                packageCommand,
            };

            serializationCommand.AddAlias("ser");

            return serializationCommand;
        }
    }
}
