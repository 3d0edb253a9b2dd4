/*
 * Builds the CLI in two passes: a first service provider with the built-in services installs and
 * loads the plugins sitecore.json lists, each plugin then adds configuration and services to the
 * same collection, and a second provider serves the commands. Settings from the root configuration
 * go into a shared ConfigurationStorage, built-in and plugin commands are joined under one root
 * command, and the arguments are run through it. A plugin that fails at any of these steps is
 * recorded in the shared FailedPluginService instead of stopping the program.
 */
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sitecore.Devex.Client.Cli.Extensibility;
using Sitecore.Devex.Client.Cli.Extensibility.Services;
using Sitecore.DevEx.Client.Cli.Commands;
using Sitecore.DevEx.Client.Logging;
using Sitecore.DevEx.Client.Services;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Exceptions;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Configuration.Plugin;
using Sitecore.DevEx.Configuration.Services.Interfaces;
using Sitecore.DevEx.Core.Client;
using Sitecore.DevEx.Publishing.Client;
using Sitecore.DevEx.Telemetry;
using Sitecore.DevEx.Telemetry.Services;
using Thinktecture.Extensions.Configuration;

namespace Sitecore.DevEx.Client.Cli
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // storage and failedPlugins are registered as instances, so both providers and the
            // loader share them; storage is filled only after the second provider is built.
            var storage = new ConfigurationStorage();
            var failedPlugins = new FailedPluginService();
            var loggingConfiguration = new LoggingConfiguration();
            var services = new ServiceCollection()
                .AddLogging(b => b.AddProvider(new ColorConsoleLoggerProvider()).AddLoggingConfiguration(loggingConfiguration)
                    .AddFilter("System.Net.Http.HttpClient", LogLevel.Warning))
                .AddDevExConfiguration()
                .AddSitecoreApiClient()
                .AddPublishing()
                .AddSitecoreCdpTelemetryClient("CLI")
                .AddSingleton<IConfigurationStorage>(storage)
                .AddSingleton<IFailedPluginService>(failedPlugins)
                .AddSingleton<IPluginManager, PluginManager>();

            // Plugins are installed and loaded with the built-in services, then add their own.
            var startServices = services.BuildServiceProvider();
            var logger = startServices.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(Program).Namespace);
            var reader = startServices.GetRequiredService<IJsonConfigurationReader>();
            // configPath may be null; then no plugins load, no root configuration is resolved and
            // a new Settings is used.
            var configPath = reader.DetermineConfigPath(args);
            List<(string Spec, ISitecoreCliExtension Extension)> plugins;
            // Only DuplicatedPackageException is caught here; any other exception from loading
            // leaves Main.
            try
            {
                plugins = await PluginLoader.LoadAsync(configPath, reader, startServices.GetRequiredService<IExternalPackageResolver>(), failedPlugins, logger);
            }
            catch (DuplicatedPackageException)
            {
                // The validator has printed the duplicates; the program cannot go on with them.
                return 1;
            }

            var configurationBuilder = new ConfigurationBuilder();
            // The loop walks a copy because a failing plugin is removed from plugins, which would
            // break enumeration of the list itself.
            foreach (var plugin in plugins.ToList())
            {
                try
                {
                    plugin.Extension.AddConfiguration(configurationBuilder);
                    plugin.Extension.AddServices(services);
                }
                catch (Exception ex)
                {
                    PluginLoader.RecordFailure(failedPlugins, logger, plugin.Spec, ex);
                    plugins.Remove(plugin);
                }
            }

            // Built after every plugin's AddServices, so plugin services exist only in this
            // provider, not in startServices.
            var container = services.BuildServiceProvider();
            var rootConfiguration = configPath == null ? null : await container.GetRequiredService<IRootConfigurationManager>().ResolveRootConfiguration(Path.GetDirectoryName(configPath));
            storage.Settings = rootConfiguration?.Settings ?? new Settings();
            storage.CliAssemblyVersion = container.GetRequiredService<IAssemblyService>().GetAssemblyVersion(typeof(Program));
            // The telemetry notice is shown only when a root configuration was found and its
            // settings enable telemetry.
            if (rootConfiguration != null && storage.Settings.TelemetryEnabled)
            {
                container.GetRequiredService<ITelemetryNotificationService>().TelemetryEnabledNotification(m => logger.LogConsoleInformation(m));
            }

            var root = new RootCommand("Manages a content server's items, roles and plugins from a project folder")
            {
                new InitCommand(container),
                new LoginCommand(container),
                new ConnectCommand(container),
                new Command("environment", "List, choose and inspect environments")
                {
                    new EnvironmentListCommand(container),
                    new EnvironmentSetCommand(container),
                    new EnvironmentCurrentCommand(container),
                    new EnvironmentInfoCommand(container),
                },
                new Command("plugin", "Add, remove, list and initialize plugins")
                {
                    new PluginAddCommand(container),
                    new PluginRemoveCommand(container),
                    new PluginListCommand(container),
                    new PluginInitCommand(container),
                },
            };

            foreach (var plugin in plugins)
            {
                try
                {
                    // ToList produces all of a plugin's commands before any is added, so a plugin
                    // that throws while producing them adds none, though it stays in plugins.
                    foreach (var command in plugin.Extension.AddCommands(container).ToList())
                    {
                        root.AddCommand((Command)command);
                    }
                }
                catch (Exception ex)
                {
                    PluginLoader.RecordFailure(failedPlugins, logger, plugin.Spec, ex);
                }
            }

            // The exit code is what invocation returns, e.g. 0 from a Handle that succeeded.
            return await root.InvokeAsync(args);
        }
    }
}
