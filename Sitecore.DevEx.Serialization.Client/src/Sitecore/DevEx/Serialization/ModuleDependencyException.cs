/*
 * An exception carrying only a message, for module dependency errors.
 */
using System;

namespace Sitecore.DevEx.Serialization
{
  public class ModuleDependencyException : Exception, IMessageOnlyException
  {
    public ModuleDependencyException(string message) : base(message)
    {
    }
  }
}
