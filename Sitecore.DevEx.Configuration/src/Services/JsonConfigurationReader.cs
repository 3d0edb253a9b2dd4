/*
 * Locates sitecore.json and reads its plugin list. DetermineConfigPath starts from the directory
 * given after -c or --config, or else the current directory, and walks upward until a
 * sitecore.json is found. GetPluginsFromSitecoreJson streams that file through a small state
 * machine that collects the strings of the first "plugins" array. It wraps each string as a
 * PluginInfo that requires a version and passes the list through the plugin validator, which
 * throws on duplicates and drops invalid specifications.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Configuration.Services.Interfaces;
using Sitecore.DevEx.Configuration.Validation.Interfaces;

namespace Sitecore.DevEx.Configuration.Services
{
    internal class JsonConfigurationReader : IJsonConfigurationReader
    {
        /// <summary>
        /// States of the streaming plugin scan: find the "plugins" property, then its array, then
        /// collect strings until the array closes.
        /// </summary>
        private enum PluginReaderState
        {
            LookingForPlugin,
            LookingForArray,
            ReadingStrings,
            Complete
        }

        private readonly IPluginValidator _pluginValidator;
        public JsonConfigurationReader(IPluginValidator pluginValidator)
        {
           _pluginValidator = pluginValidator;
        }

        public IEnumerable<PluginInfo> GetPluginsFromSitecoreJson(string configPath)
        {
            // The list is materialised before validation, so the file is read to the end of the
            // plugin array and closed here.
            var plugins = LoadPluginsFromSitecoreJson(configPath).ToList().Select(pluginSpec => new PluginInfo(pluginSpec, isVersionRequired: true)).ToList();


            return _pluginValidator.EnsureValidPlugins(plugins);
        }

        public string DetermineConfigPath(string[] args)
        {
            var configPath = Environment.CurrentDirectory;
            // Every argument is checked, so with "-c a -c b" the later value b wins; a flag given
            // as the last argument has no value and is ignored.
            for (var i = 0; i != args.Length; i++)
            {
                if (args[i].Equals("-c", StringComparison.InvariantCultureIgnoreCase) ||
                    args[i].Equals("--config", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (i != args.Length - 1)
                    {
                        configPath = args[i + 1];
                    }
                }
            }
            // Returns null when no sitecore.json exists in the chosen directory or any of its
            // ancestors, or when that directory does not exist.
            return FindConfigurationFile(new DirectoryInfo(configPath), "sitecore.json");
        }

        protected IEnumerable<string> LoadPluginsFromSitecoreJson(string configPath)
        {
            using (var sitecoreJsonFilestream = File.OpenText(configPath))
            using (var rdr = new JsonTextReader(sitecoreJsonFilestream))
            {
                PluginReaderState readerState = PluginReaderState.LookingForPlugin;

                // The loop ends on the first read after the state becomes Complete, so only the
                // first "plugins" property is used.
                while (rdr.Read() && readerState != PluginReaderState.Complete)
                {
                    switch (readerState)
                    {
                        case PluginReaderState.LookingForPlugin:
                            // Property names match case-insensitively at any nesting depth, so a
                            // nested "Plugins" key also counts if it comes first.
                            if (rdr.TokenType == JsonToken.PropertyName && (rdr.Value as string).Equals("plugins", StringComparison.InvariantCultureIgnoreCase))
                            {
                                readerState = PluginReaderState.LookingForArray;
                            }

                            break;

                        case PluginReaderState.LookingForArray:
                            if (rdr.TokenType == JsonToken.StartArray)
                            {
                                readerState = PluginReaderState.ReadingStrings;
                            }
                            else if (rdr.TokenType == JsonToken.PropertyName)
                            {
                                readerState = PluginReaderState.Complete; // In this case the plugins value was not an array.
                            }

                            break;

                        case PluginReaderState.ReadingStrings:
                            // Only string tokens are collected; other token types inside the array
                            // are passed over.
                            if (rdr.TokenType == JsonToken.String)
                            {
                                yield return (string)rdr.Value;
                            }
                            else if (rdr.TokenType == JsonToken.EndArray)
                            {
                                readerState = PluginReaderState.Complete;
                            }

                            break;
                    }
                }
            }
        }

        #region Private members

        /// <summary>
        /// Recursive upward search: checks for the file in the current directory, then repeats in
        /// each parent until the filesystem root.
        /// </summary>
        private string FindConfigurationFile(DirectoryInfo currentDirectory, string configurationFileName)
        {
            if (!currentDirectory.Exists)
                return null;
            string configurationFilePath = Path.Combine(currentDirectory.FullName, configurationFileName);
            if (File.Exists(configurationFilePath))
                return configurationFilePath;
            DirectoryInfo parent = currentDirectory.Parent;
            if (parent == null)
                return null;
            return FindConfigurationFile(parent, configurationFileName);
        }

        #endregion
    }
}
