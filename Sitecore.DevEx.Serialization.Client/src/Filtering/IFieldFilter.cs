using System;
using System.Collections.Generic;
using System.Linq;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Serialization.Client.Configuration;

namespace Sitecore.DevEx.Serialization.Client.Filtering
{
  public interface IFieldFilter
  {
    /// <summary>
    /// False for a field that is neither compared nor written.
    /// </summary>
    bool Includes(Guid fieldId);
  }

  /// <summary>
  /// Leaves out the fields that the root configuration or any of the modules excludes.
  /// </summary>
  public class ConfigurationFieldFilter : IFieldFilter
  {
    private readonly HashSet<Guid> _excludedFieldIds;

    public ConfigurationFieldFilter(SerializationModuleConfigurationCollection modules, SerializationRootConfiguration rootConfiguration)
    {
      _excludedFieldIds = new HashSet<Guid>(modules.SelectMany(module => module.Items?.ExcludedFields ?? new List<FieldFilter>())
        .Concat(rootConfiguration?.ExcludedFields ?? new List<FieldFilter>())
        .Select(field => Guid.TryParse(field.FieldId, out var id) ? id : Guid.Empty));
    }

    public bool Includes(Guid fieldId) => !_excludedFieldIds.Contains(fieldId);
  }
}
