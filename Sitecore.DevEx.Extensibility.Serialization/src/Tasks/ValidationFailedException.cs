/*
 * Thrown when filesystem validation fails; it also implements IMessageOnlyException.
 */
using System;

namespace Sitecore.DevEx.Extensibility.Serialization.Tasks
{
    public class ValidationFailedException : Exception, IMessageOnlyException
    {
        public ValidationFailedException(string message) : base(message)
        {
        }
    }
}
