using System.Text.RegularExpressions;

namespace Sitecore.DevEx.Serialization
{
  public static class WildcardUtility
  {
    /// <summary>
    /// True when the whole input matches the pattern, where '*' stands for any run of characters
    /// and '?' for one character.
    /// </summary>
    public static bool IsWildcardMatch(string input, string pattern, bool ignoreCase)
    {
      if (input == null || pattern == null)
      {
        return false;
      }

      string regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
      return Regex.IsMatch(input, regex, ignoreCase ? RegexOptions.IgnoreCase | RegexOptions.Singleline : RegexOptions.Singleline);
    }
  }
}
