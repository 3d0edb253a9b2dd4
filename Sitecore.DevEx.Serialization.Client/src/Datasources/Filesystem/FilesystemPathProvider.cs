using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Serialization.Client.Datasources.Filesystem
{
  /// <summary>
  /// Where an item's file lies: below the subtree's folder, at the item's path relative to the
  /// parent of the subtree's root (Home/About.yml for /sitecore/content/Home/About under
  /// /sitecore/content/Home). A rule's alias stands for the rule's path. A relative path longer than
  /// the subtree's MaxRelativePathLength is cut and ends in a hash of the whole path.
  /// </summary>
  public class FilesystemPathProvider
  {
    private static readonly char[] _invalidCharacters = Path.GetInvalidFileNameChars().Concat("<>:\"/\\|?*").Distinct().ToArray();
    private readonly IReadOnlyList<FilesystemTreeSpec> _subtrees;
    private readonly ILogger _logger;

    public FilesystemPathProvider(IEnumerable<FilesystemTreeSpec> subtrees, ILoggerFactory loggerFactory)
    {
      _subtrees = subtrees.ToList();
      _logger = loggerFactory.CreateLogger<FilesystemPathProvider>();
    }

    /// <summary>
    /// The file of the first subtree that includes the path; null when none does.
    /// </summary>
    public string GetPhysicalPathForItemPath(ItemPath path, string extension)
    {
      var subtree = _subtrees.FirstOrDefault(spec => spec.IncludesPath(path, NullLogger.Instance));
      var physicalPath = subtree == null ? null : GetPhysicalPath(subtree, path, extension);
      _logger.LogDebug($"{path} is serialized at {physicalPath ?? "no place"}.");
      return physicalPath;
    }

    public static string GetPhysicalPath(FilesystemTreeSpec subtree, ItemPath path, string extension)
    {
      string relative;
      var rule = subtree.MatchingRule(path) as FilesystemTreeSpecRule;
      if (!string.IsNullOrWhiteSpace(rule?.Alias))
      {
        relative = rule.Alias + path.ToPathString().Substring(subtree.RulePath(rule).ToPathString().Length);
      }
      else
      {
        string root = subtree.Path.ToPathString();
        relative = path.ToPathString().Substring(root.LastIndexOf('/') + 1);
      }

      relative = string.Join("/", relative.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
        .Select(segment => new string(segment.Select(c => _invalidCharacters.Contains(c) ? '_' : c).ToArray())));
      int max = subtree.MaxRelativePathLength > 0 ? subtree.MaxRelativePathLength : SerializationRootConfiguration.MaxRelativeItemPathLengthDefault;
      if (relative.Length > max)
      {
        using (var sha = SHA1.Create())
        {
          string hash = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(relative.ToUpperInvariant()))).Replace("-", string.Empty).Substring(0, 8);
          relative = relative.Substring(0, Math.Max(0, max - hash.Length - 1)).TrimEnd('/') + "_" + hash;
        }
      }

      return Path.Combine(subtree.PhysicalPath, relative.Replace('/', Path.DirectorySeparatorChar) + extension);
    }
  }
}
