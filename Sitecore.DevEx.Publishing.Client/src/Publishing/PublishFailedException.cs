/*
 * Exception thrown when a publish fails or its ID is lost; it implements IMessageOnlyException.
 */
using System;

namespace Sitecore.DevEx.Publishing.Client.Publishing
{
    public class PublishFailedException : Exception, IMessageOnlyException
    {
        public PublishFailedException(string message) : base(message)
        {
        }
    }
}
