/*
 * Exception thrown when the identity provider rejects or does not authorize the configured client
 * ID during device authorization.
 */
using System;

namespace Sitecore.DevEx.Configuration.Authentication
{
    public class InvalidClientException : Exception, IMessageOnlyException
    {
        public InvalidClientException(string message)
            : base(message)
        {
        }

        public InvalidClientException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
