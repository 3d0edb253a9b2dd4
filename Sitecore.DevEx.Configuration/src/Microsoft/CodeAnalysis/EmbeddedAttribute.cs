using System;

namespace Microsoft.CodeAnalysis
{
  /// <summary>
  /// Marker attribute declared in source, single use; the compiler requires that it can be applied to
  /// any type as well as the assembly.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Assembly | System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Enum | System.AttributeTargets.Interface | System.AttributeTargets.Delegate, AllowMultiple = false)]
  internal sealed class EmbeddedAttribute : Attribute
  {
    public EmbeddedAttribute()
    { }
  }
}
