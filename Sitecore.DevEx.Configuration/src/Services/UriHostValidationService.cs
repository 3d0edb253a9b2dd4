/*
 * Checks that a configured host is a well-formed absolute URI using http or https, and throws
 * InvalidHostUriException otherwise. hostName only labels the message and is lower-cased for it.
 */
using System;
using Sitecore.DevEx.Configuration.Exceptions;

namespace Sitecore.DevEx.Configuration.Services
{
    public class UriHostValidationService : IUriHostValidationService
    {
        public void Validate(string host, string hostName)
        {
            string hostNameToLower = hostName.ToLower();

            if (!Uri.IsWellFormedUriString(host, UriKind.Absolute))
            {
                throw new InvalidHostUriException($"The {hostNameToLower} host: '{host}' has not properly formatted.");
            }

            Uri uri = new Uri(host);

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                throw new InvalidHostUriException($"The {hostNameToLower} host: '{host}' uses not proper protocol specification '{uri.Scheme}', please use '{Uri.UriSchemeHttp}' or '{Uri.UriSchemeHttps}' instead.");
            }
        }
    }
}
