/*
 * Exception thrown when no usable token can be obtained, such as missing client credentials,
 * identity-provider errors or a rejected refresh token.
 */
using System;

namespace Sitecore.DevEx.Configuration.Authentication
{
    public class NotAuthenticatedException : Exception, IMessageOnlyException
    {
        public NotAuthenticatedException(string message)
            : base(message)
        {
        }

        public NotAuthenticatedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
