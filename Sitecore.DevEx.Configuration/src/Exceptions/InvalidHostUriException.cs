using System;

namespace Sitecore.DevEx.Configuration.Exceptions
{
    /// <summary>
    /// Exception that gets thrown when user providing invalid host uri
    /// </summary>
    /// <seealso cref="IMessageOnlyException" />
    public class InvalidHostUriException : Exception, IMessageOnlyException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidHostUriException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public InvalidHostUriException(string message) : base(message)
        {
        }
    }
}
