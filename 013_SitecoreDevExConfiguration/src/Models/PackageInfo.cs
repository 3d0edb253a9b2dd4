using System;
using System.IO;

namespace Sitecore.DevEx.Configuration.Models
{
  /// <summary>
  /// A package name and version; wildcard specs hold NuGet range syntax in Version.
  /// </summary>
  public class PackageInfo
  {
    private const string _wildcardSymbols = "*()[],";
    
    /// <summary>
    /// Creates a new instance of the PackageInfo class
    /// </summary>
    [Obsolete("Will be removed in next major releases.")]
    public PackageInfo()
    {
    }

    public string Path { get; set; }

    public string Name { get; set; }

    public string Version { get; set; }

    public string PackageSpec { get; set; }

    public bool IsWildcardVersion { get; set; }

    public bool IsExtracted { get; set; }

    private void ResolveNameAndVersionBySpec()
    {
      string[] parts = PackageSpec.Split('@');
      bool hasVersion = parts.Length == 2;
      Name = parts[0];
      Version = hasVersion
        ? parts[1]
        : string.Empty;
    }
  }
}
