/*
 * Holds login options; a null Authority, Cm, AllowWrite or ClientCredentials means the stored
 * environment setting is kept.
 */
using System;

namespace Sitecore.DevEx.Client.Tasks
{
    public class LoginTaskOptions : TaskOptionsBase
    {
        public string Config { get; set; }
        public string EnvironmentName { get; set; }
        public Uri Authority { get; set; }
        public Uri Cm { get; set; }
        public bool? AllowWrite { get; set; }
        public bool? ClientCredentials { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string AuthParameters { get; set; }
        public bool Insecure { get; set; }
        public string Ref { get; set; }
        public string Audience { get; set; }
        public bool AsDefault { get; set; }

        public override void Validate()
        {
            Require(nameof(Config));
            // Only a null or blank EnvironmentName is replaced, so a name that is given is never
            // changed.
            Default(nameof(EnvironmentName), "default");
            if (ClientCredentials.HasValue)
            {
                // Only an explicit false combined with a non-blank secret fails. A secret with
                // ClientCredentials unset passes, and LoginTask then decides from the stored
                // setting.
                if (!ClientCredentials.Value && !string.IsNullOrWhiteSpace(ClientSecret))
                {
                    throw new TaskValidationException("ClientSecret was passed, but ClientCredentials was not true. This parameter is only used for client credentials authentication.");
                }
            }
        }
    }
}
