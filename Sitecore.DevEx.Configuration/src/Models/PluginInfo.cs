/*
 * Splits a "name@version" plugin spec and records whether it is valid, with the version required
 * unless the caller passes false.
 */
namespace Sitecore.DevEx.Configuration.Models
{
  public class PluginInfo
  {
    public PluginInfo(string pluginSpec, bool isVersionRequired = true)
    {
      IsVersionRequired = isVersionRequired;
      // A null spec becomes empty, giving an empty Name and an invalid specification.
      NugetPackageSpec = pluginSpec ?? string.Empty;
      ResolveNameAndVersionBySpec();
    }

    public virtual string InvalidSpecificationMessage => $"Invalid plugin specification {NugetPackageSpec}. The plugin must be of the form [Package Name]@[Package Version].";

    public string Name { get; private set; }

    public string Version { get; private set; }

    public bool IsVersionRequired { get; }

    public bool IsValidSpecification { get; private set; }

    public string NugetPackageSpec { get; private set; }

    private void ResolveNameAndVersionBySpec()
    {
      string[] parts = NugetPackageSpec.Split('@');
      Name = parts[0];
      Version = parts.Length == 2 ? parts[1] : string.Empty;
      bool hasVersion = parts.Length == 2 && !string.IsNullOrEmpty(parts[1]);
      // "Foo" and "Foo@" count as empty versions, while "Foo@1@2" splits into three parts and
      // matches neither case, so it stays invalid with an empty Version.
      bool hasEmptyVersion = parts.Length == 1 || parts.Length == 2 && string.IsNullOrEmpty(parts[1]);
      if (string.IsNullOrEmpty(Name))
      {
        return;
      }

      if (hasVersion)
      {
        IsValidSpecification = !IsVersionRequired || (IsVersionRequired && !string.IsNullOrEmpty(Version));
        return;
      }

      if (hasEmptyVersion)
      {
        if (IsVersionRequired)
        {
          return;
        }
        // When the version is optional, "Foo@" is rewritten to "Foo" and accepted.
        NugetPackageSpec = NugetPackageSpec.TrimEnd('@');
        IsValidSpecification = true;
      }
    }
  }
}
