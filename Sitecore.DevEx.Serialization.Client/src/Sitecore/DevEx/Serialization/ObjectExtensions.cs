/*
 * Throws ArgumentNullException, naming the given parameter, when the value is null.
 */
using System;

namespace Sitecore.DevEx.Serialization
{
  public static class ObjectExtensions
  {
    public static void ThrowIfNull(this object value, string name)
    {
      if (value == null)
      {
        throw new ArgumentNullException(name);
      }
    }
  }
}
