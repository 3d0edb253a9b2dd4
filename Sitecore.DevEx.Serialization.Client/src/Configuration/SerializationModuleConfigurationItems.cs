/*
 * Holds a module's Items section: a path, the subtree includes and the excluded fields. Both list
 * getters replace null with an empty list, so callers can loop over them without null checks.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;

namespace Sitecore.DevEx.Serialization.Client.Configuration
{
  public class SerializationModuleConfigurationItems
  {
    private IList<FilesystemTreeSpec> _includes = new List<FilesystemTreeSpec>();
    private IList<FieldFilter> _excludedFields = new List<FieldFilter>();

    public string Path { get; set; }

    /// <summary>
    /// These attributes take effect only where data-annotation validation runs; the module's own
    /// Validate accepts an empty Includes list.
    /// </summary>
    [Required]
    [MinLength(1)]
    public IList<FilesystemTreeSpec> Includes { get => _includes ??= new List<FilesystemTreeSpec>(); set { _includes = value; } }
    public IList<FieldFilter> ExcludedFields { get => _excludedFields ??= new List<FieldFilter>(); set { _excludedFields = value; } }
  }
}
