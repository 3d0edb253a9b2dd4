/*
 * Shape of the user configuration file: a schema path, endpoints keyed by name and the name of the
 * default endpoint. It is converted to and from RootConfiguration by mapping Endpoints to
 * Environments and DefaultEndpoint to DefaultEnvironment.
 */
using System;
using System.Collections.Generic;
using Sitecore.DevEx.Configuration.Models;
using Newtonsoft.Json;

namespace Sitecore.DevEx.Configuration.Models
{
    internal class UserConfiguration : IPublicJsonSchema
    {
        /// <summary>
        /// Names are compared ignoring case, so "Default" and "default" refer to the same endpoint
        /// in a dictionary created here.
        /// </summary>
        private IDictionary<string, EnvironmentConfiguration> _endpoints = new Dictionary<string, EnvironmentConfiguration>(StringComparer.OrdinalIgnoreCase);

        [JsonProperty("$schema")]
        public string Schema { get; set; } = "./schemas/UserConfiguration.schema.json";

        public IDictionary<string, EnvironmentConfiguration> Endpoints
        {
            // A null assignment is replaced by a fresh dictionary that also ignores case.
            get => _endpoints ??= new Dictionary<string, EnvironmentConfiguration>(StringComparer.OrdinalIgnoreCase);
            // An assigned dictionary is stored as given and keeps its own key comparer. Only
            // dictionaries created by this class ignore case.
            set => _endpoints = value;
        }
        public string DefaultEndpoint { get; set; }

        public void CopyTo(RootConfiguration configuration)
        {
            configuration.Environments = Endpoints;
            configuration.DefaultEnvironment = DefaultEndpoint;
        }

        /// <summary>
        /// If Environments is null, the getter later supplies an empty case-insensitive dictionary
        /// instead of returning null.
        /// </summary>
        public static UserConfiguration ReadFrom(RootConfiguration configuration)
        {
            return new UserConfiguration
            {
                Endpoints = configuration.Environments,
                DefaultEndpoint = configuration.DefaultEnvironment
            };
        }
    }
}
