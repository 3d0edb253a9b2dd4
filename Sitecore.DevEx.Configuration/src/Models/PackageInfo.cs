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

    /// <summary>
    /// Parses a "name@version" spec; a spec without '@' leaves Version empty. A version holding any
    /// of * ( ) [ ] , is a NuGet range, for example "1.*" or "[1.0,2.0)".
    /// </summary>
    public PackageInfo(string packageSpec)
    {
      PackageSpec = packageSpec ?? throw new ArgumentNullException(nameof(packageSpec));
      ResolveNameAndVersionBySpec();
      IsWildcardVersion = Version.IndexOfAny(_wildcardSymbols.ToCharArray()) >= 0;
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
