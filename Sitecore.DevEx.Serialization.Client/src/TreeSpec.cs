using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Serialization.Client
{
  /// <summary>
  /// A subtree of the content tree: a root path, which items below it belong (scope) and what a push
  /// may do to them. Rules refine both for the items at and below their own paths; the first rule
  /// whose path holds the item decides.
  /// </summary>
  public class TreeSpec
  {
    private IList<TreeSpecRule> _rules = new List<TreeSpecRule>();

    public ItemPath Path { get; set; }

    public TreeScope Scope { get; set; } = TreeScope.ItemAndDescendants;

    public AllowedPushOperations AllowedPushOperations { get; set; } = AllowedPushOperations.CreateUpdateAndDelete;

    public IList<TreeSpecRule> Rules { get => GetRules(); set { _rules = value; } }

    protected virtual IList<TreeSpecRule> GetRules() => _rules ??= new List<TreeSpecRule>();

    public bool IncludesPath(ItemPath path, ILogger logger)
    {
      int? depth = Depth(Path, path);
      if (depth == null || !InScope(Scope, depth.Value))
      {
        logger.LogDebug($"{path} is outside {Path} (scope {Scope}).");
        return false;
      }

      var rule = MatchingRule(path);
      if (rule?.Scope == null)
      {
        logger.LogInformation($"{path} is within {Path} (scope {Scope}){(rule == null ? string.Empty : $", rule {RulePath(rule)} keeps that scope")}.");
        return true;
      }

      bool included = InScope(rule.Scope.Value, Depth(RulePath(rule), path).Value);
      logger.LogInformation($"{path} is {(included ? "included" : "excluded")} by rule {RulePath(rule)} (scope {rule.Scope}).");
      return included;
    }

    public AllowedPushOperations GetAllowedPushOperationsForItem(ItemPath path, ILogger logger)
    {
      var rule = MatchingRule(path);
      if (rule?.AllowedPushOperations != null)
      {
        logger.LogInformation($"Push operations for {path}: {rule.AllowedPushOperations} (rule {RulePath(rule)}).");
        return rule.AllowedPushOperations.Value;
      }

      logger.LogInformation($"Push operations for {path}: {AllowedPushOperations} ({Path}).");
      return AllowedPushOperations;
    }

    /// <summary>
    /// A rule's path is relative to the spec's path unless it already starts with it.
    /// </summary>
    public ItemPath RulePath(TreeSpecRule rule)
    {
      var rulePath = rule.Path;
      return Depth(Path, rulePath) != null ? rulePath : ItemPath.FromPathString(Path.ToPathString() + rulePath.ToPathString());
    }

    public TreeSpecRule MatchingRule(ItemPath path)
    {
      return Rules.FirstOrDefault(rule => rule?.Path != null && Depth(RulePath(rule), path) != null);
    }

    /// <summary>
    /// How many levels below root the path is; null when it is not at or below root.
    /// </summary>
    public static int? Depth(ItemPath root, ItemPath path)
    {
      string rootText = root.ToPathString(), pathText = path.ToPathString();
      if (string.Equals(rootText, pathText, StringComparison.OrdinalIgnoreCase))
      {
        return 0;
      }

      string prefix = rootText == "/" ? "/" : rootText + "/";
      if (!pathText.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
      {
        return null;
      }

      return pathText.Substring(prefix.Length).Split('/').Length;
    }

    private static bool InScope(TreeScope scope, int depth)
    {
      switch (scope)
      {
        case TreeScope.ItemAndDescendants:
          return true;
        case TreeScope.ItemAndChildren:
          return depth <= 1;
        case TreeScope.SingleItem:
          return depth == 0;
        case TreeScope.DescendantsOnly:
          return depth > 0;
        default:
          return false;
      }
    }

    public override string ToString() => Path?.ToPathString();
  }

  public class TreeSpecRule
  {
    public ItemPath Path { get; set; }

    public TreeScope? Scope { get; set; }

    public AllowedPushOperations? AllowedPushOperations { get; set; }
  }
}
