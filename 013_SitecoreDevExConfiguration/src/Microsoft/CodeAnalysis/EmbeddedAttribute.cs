using System;

namespace Microsoft.CodeAnalysis
{
  /// <summary>
  /// Marker attribute declared in source, restricted to assemblies and single use.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = false)]
  internal sealed class EmbeddedAttribute : Attribute
  {
    public EmbeddedAttribute()
    { }
  }
}
