using System.Collections.Generic;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Serialization.Client.Configuration;
using SYMENIA.VSIX.PermissiveParser.Models;

namespace SYMENIA.VSIX.Configuration.Models
{
    /// <summary>
    /// Model for proxying all configurations together into a single structure for either "easy" manipulation (IO pipeline approximation)
    /// </summary>
    public class SYMENIAConfiguration
    {
        /// <summary>
        /// Root configuration for the instance.
        /// </summary>
        public RootConfiguration RootConfiguration { get; set; }

        /// <summary>
        /// Collection of configurations bound to the serializers in use.
        /// </summary>
        public SerializationModuleConfigurationCollection SerializationModuleConfigurations { get; set; }

        /// <summary>
        /// Collection of configurations loaded from add-ons following the ICM schema.
        /// </summary>
        public IList<RawInstanceConfigurationModule> RawInstanceConfigurationModules { get; set; }

        /// <summary>
        /// The root configuration file known as PermissiveParser (SYMENIA Add-On) to the IDE
        /// </summary>
        public VSIXRootConfig PPRootConfiguration { get; set; }
    }
}
