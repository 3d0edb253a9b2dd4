/*
 * Plugs the resource package commands into the Sitecore CLI extension points. AddServices
 * registers the create commands, their tasks' loggers, the glob resolver, the YAML formatter and
 * the package factory. AddCommands then resolves both create commands from the built container and
 * nests them under an "itemres" parent command. AddServices must therefore have populated the
 * container first, since GetRequiredService throws when a command type is missing.
 * AddConfiguration contributes nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sitecore.Devex.Client.Cli.Extensibility;
using Sitecore.Devex.Client.Cli.Extensibility.Subcommands;
using Sitecore.DevEx.Extensibility.ResourcePackage.Commands;
using Sitecore.DevEx.ResourcePackage.Client;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting.Yaml;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Extensibility.ResourcePackage.Tasks;

namespace Sitecore.DevEx.Extensibility.ResourcePackage
{
    /// <summary>
    /// Entry point the CLI host calls to add services and commands for the resource package
    /// extension.
    /// </summary>
    public class RegisterExtension : ISitecoreCliExtension
    {
        public IEnumerable<ISubcommand> AddCommands(IServiceProvider container)
        {
            return new[] { CreateResourcePackageCommand(container) };
        }

        [ExcludeFromCodeCoverage]
        public void AddConfiguration(IConfigurationBuilder configBuilder)
        {
        }

        /// <summary>
        /// Every registration is a singleton except the tree sync executor, which is transient.
        /// </summary>
        public void AddServices(IServiceCollection serviceCollection)
        {
            serviceCollection
                        .AddSerialization()
                        .AddResourcePackage()
                        .AddSingleton<PackageCreateCommand>() 
                        .AddSingleton<UnicornPackageCreateCommand>()
                        .AddSingleton<IModuleGlobResolver, ModuleGlobResolver>()
                        .AddSingleton(t => t.GetService<ILoggerFactory>().CreateLogger<ModuleGlobResolver>())
                        .AddSingleton(t => t.GetService<ILoggerFactory>().CreateLogger<PackageCreateTask>())
                        .AddSingleton(t => t.GetService<ILoggerFactory>().CreateLogger<UnicornPackageCreateTask>())
                        .AddSingleton<ISerializationFormatter, YamlSerializationFormatter>()
                        .AddSingleton<IResourceItemPackageFactory, ResourceItemPackageFactory>();
            // TryAdd registers the executor only when no ITreeSyncOperationExecutor registration
            // exists yet, so any earlier registration is kept.
            serviceCollection.TryAddTransient<ITreeSyncOperationExecutor, TreeSyncOperationExecutor>();
        }

        /// <summary>
        /// Both subcommands are singletons, so every call to this method attaches the same command
        /// instances to a new parent.
        /// </summary>
        private static ISubcommand CreateResourcePackageCommand(IServiceProvider container)
        {
            var command = new ResourcePackageCommand("itemres",
                "Resource Items Package commands");
            command.AddCommand(container.GetRequiredService<PackageCreateCommand>());
            command.AddCommand(container.GetRequiredService<UnicornPackageCreateCommand>());
            return command;
        }
    }
}
