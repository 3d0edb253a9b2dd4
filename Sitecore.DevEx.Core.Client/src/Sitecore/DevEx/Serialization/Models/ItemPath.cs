/*
 * Normalizes a path string once, at creation. Equality, hash code and the == operators share one
 * ordinal case-insensitive rule, so equal paths also hash alike in sets and dictionaries.
 */
using System;

namespace Sitecore.DevEx.Serialization.Models
{
  /// <summary>
  /// A content tree path such as /sitecore/content/Home: always starting with '/', never ending
  /// with one, compared ignoring case.
  /// </summary>
  public sealed class ItemPath : IEquatable<ItemPath>
  {
    private readonly string _path;

    private ItemPath(string path)
    {
      _path = path;
    }

    public static ItemPath FromPathString(string path)
    {
      if (path == null)
        throw new ArgumentNullException(nameof(path));
      // Whitespace is trimmed first, then slashes, before one '/' is prefixed: " content/Home/ "
      // becomes "/content/Home", and "" or "/" becomes "/".
      return new ItemPath("/" + path.Trim().Trim('/'));
    }

    public string ToPathString() => _path;

    public override string ToString() => _path;

    public bool Equals(ItemPath other) => other != null && string.Equals(_path, other._path, StringComparison.OrdinalIgnoreCase);

    public override bool Equals(object obj) => Equals(obj as ItemPath);

    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(_path);

    /// <summary>
    /// Two nulls are equal; a null left side with a non-null right is not.
    /// </summary>
    public static bool operator ==(ItemPath left, ItemPath right) => left?.Equals(right) ?? right is null;

    public static bool operator !=(ItemPath left, ItemPath right) => !(left == right);
  }
}
