/*
 * Holds the options for connecting an environment to a reference environment and checks that
 * Config, EnvironmentName, Cm and Ref are set and that Cm is an absolute http or https URL.
 */
using System;
using Sitecore.DevEx.Configuration.Extensions;

namespace Sitecore.DevEx.Client.Tasks
{
    public class ConnectTaskOptions : TaskOptionsBase
    {
        public string Config { get; set; }   
        
        public string EnvironmentName { get; set; }  
        
        public Uri Cm { get; set; }

        public string Ref { get; set; }

        public bool? AllowWrite { get; set; }

        public override void Validate()
        {
            Require(nameof(Config));
            Require(nameof(EnvironmentName));
            Require(nameof(Cm));
            Require(nameof(Ref));
            // This runs after the Require calls, so Cm is non-null here.
            if (!Cm.IsValidUrl())
            {
                throw new Configuration.InvalidConfigurationException(string.Format("Sitecore content management hostname '{0}' is incorrect, it should be absolute URI with http/https scheme", Cm));
            }
        }
    }
}
