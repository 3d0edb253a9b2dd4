using System.Collections.Generic;

namespace Sitecore.DevEx.Serialization.Models.Roles
{
  /// <summary>
  /// A security role and the roles it is a member of. Two roles are equal when name and
  /// memberships match, wherever they are stored.
  /// </summary>
  public interface IRoleData
  {
    /// <summary>
    /// "domain\name".
    /// </summary>
    string RoleName { get; }

    IEnumerable<string> MemberOfRoles { get; }

    /// <summary>
    /// Where the role is stored (a file path for serialized roles).
    /// </summary>
    string SerializedItemId { get; }
  }
}
