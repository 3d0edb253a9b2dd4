/*
 * Serialization options for a root configuration: failure handling, path defaults, orphan removal
 * for roles and users, and fields to exclude. Validate checks that every excluded-field id is a
 * GUID and that no id appears twice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Sitecore.DevEx.Configuration.Models
{
  public class SerializationRootConfiguration
  {
    private IList<FieldFilter> _excludedFields = new List<FieldFilter>();

    public const int MaxRelativeItemPathLengthDefault = 120;
    public const string ModuleRelativeSerializationPathDefault = "serialization";

    [DefaultValue(false)]
    public bool ContinueOnItemFailure { get; set; }

    /// <summary>
    /// The initializer, not the attribute, supplies 120 when the JSON omits the value.
    /// </summary>
    [DefaultValue(MaxRelativeItemPathLengthDefault)]
    public int DefaultMaxRelativeItemPathLength { get; set; } = MaxRelativeItemPathLengthDefault;

    [DefaultValue(ModuleRelativeSerializationPathDefault)]
    public string DefaultModuleRelativeSerializationPath { get; set; } = ModuleRelativeSerializationPathDefault;

    [DefaultValue(true)]
    public bool RemoveOrphansForRoles { get; set; } = true;

    [DefaultValue(true)]
    public bool RemoveOrphansForUsers { get; set; } = true;

    public IList<FieldFilter> ExcludedFields
    {
      // Assigning null is allowed; the next read creates a fresh empty list.
      get => _excludedFields ?? (_excludedFields = new List<FieldFilter>());
      set => _excludedFields = value;
    }

    public void Validate()
    {
      HashSet<Guid> fieldIds = new HashSet<Guid>();

      foreach (FieldFilter fieldFilter in ExcludedFields)
      {
        // Any format Guid.TryParse accepts passes, while a null or malformed FieldId throws.
        if (!Guid.TryParse(fieldFilter.FieldId, out Guid fieldId))
        {
          throw new InvalidConfigurationException($"SerializationRootConfiguration: ExcludedFields excludes contains invalid Guid {fieldFilter.FieldId}. {Environment.NewLine}");
        }

        // Ids are compared as parsed Guids, so the same id written with and without braces counts
        // as a duplicate.
        if (fieldIds.Contains(fieldId))
        {
          throw new InvalidConfigurationException($"SerializationRootConfiguration: ExcludedFields contains duplicated field ids {fieldFilter.FieldId}. Id must be unique within a module. {Environment.NewLine}");
        }
        fieldIds.Add(fieldId);
      }
    }
  }
}
