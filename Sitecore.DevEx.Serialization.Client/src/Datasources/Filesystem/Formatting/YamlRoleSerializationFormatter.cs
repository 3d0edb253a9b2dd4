/*
 * Reads and writes one role per YAML file through the shared YamlFile helper and a private class
 * whose properties are the keys. A role without a name is rejected on read, and a missing MemberOf
 * list reads as empty. On write, a null member list becomes an empty one.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting.Yaml;
using Sitecore.DevEx.Serialization.Models.Roles;

namespace Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting
{
  /// <summary>
  /// A role as YAML: "Role: domain\name" and the list "MemberOf".
  /// </summary>
  public class YamlRoleSerializationFormatter : IRoleSerializationFormatter
  {
    public string FileExtension => ".yml";

    public Task<IRoleData> ReadSerializedRole(Stream stream, string path)
    {
      var role = YamlFile.Read<RoleFile>(stream, path);
      // A name that is empty or only whitespace fails just as a missing key does.
      if (string.IsNullOrWhiteSpace(role?.Role))
      {
        throw new YamlFormatException($"{path} holds no role name.");
      }

      return Task.FromResult<IRoleData>(new SerializedRoleData(role.Role, (role.MemberOf ?? new List<string>()).ToArray(), path));
    }

    public Task WriteSerializedRole(IRoleData role, Stream stream)
    {
      YamlFile.Write(new RoleFile { Role = role.RoleName, MemberOf = role.MemberOfRoles?.ToList() ?? new List<string>() }, stream);
      return Task.CompletedTask;
    }

    private class RoleFile
    {
      public string Role { get; set; }

      public List<string> MemberOf { get; set; }
    }
  }
}
