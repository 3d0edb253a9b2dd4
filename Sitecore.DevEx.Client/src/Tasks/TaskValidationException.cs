/*
 * Exception for failed option checks, carrying only a message and tagged with the
 * IMessageOnlyException marker.
 */
using System;
using Sitecore.DevEx.Client.Logging;

namespace Sitecore.DevEx.Client.Tasks
{
    public class TaskValidationException : Exception, IMessageOnlyException
    {
        public TaskValidationException(string message) : base(message)
        {
        }
    }
}
