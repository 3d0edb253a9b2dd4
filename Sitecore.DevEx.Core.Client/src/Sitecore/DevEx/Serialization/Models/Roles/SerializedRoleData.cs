/*
 * A security role read from serialized files, whose equality ignores where it is stored, so it can
 * be matched by name and memberships against an IRoleData from another store.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sitecore.DevEx.Serialization.Models.Roles
{
  public class SerializedRoleData : IRoleData
  {
    /// <summary>
    /// Leaves every property null; Equals then treats the memberships as empty.
    /// </summary>
    public SerializedRoleData()
    {
    }

    public SerializedRoleData(string roleName, string[] memberOfRoles, string serializedItemId)
    {
      RoleName = roleName;
      MemberOfRoles = memberOfRoles;
      SerializedItemId = serializedItemId;
    }

    public string RoleName { get; set; }

    public IEnumerable<string> MemberOfRoles { get; set; }

    public string SerializedItemId { get; set; }

    /// <summary>
    /// Equal when the names match and the memberships hold the same roles, all ignoring case and
    /// order; SerializedItemId is not compared.
    /// </summary>
    public override bool Equals(object obj)
    {
      return obj is IRoleData other
        && string.Equals(RoleName, other.RoleName, StringComparison.OrdinalIgnoreCase)
        && new HashSet<string>(MemberOfRoles ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase)
          .SetEquals(other.MemberOfRoles ?? Enumerable.Empty<string>());
    }

    /// <summary>
    /// Hashes only the name, ignoring case, so roles that Equals calls equal share a hash; a null
    /// name hashes to 0.
    /// </summary>
    public override int GetHashCode() => RoleName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(RoleName);

    public override string ToString() => RoleName;
  }
}
