/*
 * Holds a serialization module's item includes, excluded fields and role predicates. Validate
 * throws InvalidConfigurationException at the first problem it finds. It checks the namespace and
 * replaces a missing Items section. It then validates each include and requires include names and
 * physical paths to be unique ignoring case, and finally checks the excluded field ids and the
 * roles. Errors from nested Validate calls are rethrown with the module namespace and
 * SourceIdentifier added, keeping the original as the inner exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
using Sitecore.DevEx.Serialization.Models.Roles;

namespace Sitecore.DevEx.Serialization.Client.Configuration
{
  public class SerializationModuleConfiguration : ModuleConfiguration, IModuleFileJsonSchemaPart
  {
    public SerializationModuleConfigurationItems Items { get; set; } = new SerializationModuleConfigurationItems();

    private IList<RolePredicateItem> _roles = new List<RolePredicateItem>();
    /// <summary>
    /// The getter never returns null: if null was assigned, the first read stores and returns a new
    /// empty list.
    /// </summary>
    public IList<RolePredicateItem> Roles { get => _roles ??= new List<RolePredicateItem>(); set { _roles = value; } }

    public void Validate()
    {
      // A namespace of only whitespace is rejected the same way as null or empty.
      if (string.IsNullOrWhiteSpace(this.Namespace))
      {
        throw new InvalidConfigurationException("Namespace was null or empty " + Environment.NewLine +
                                                "  in " + this.SourceIdentifier);
      }

      // A missing Items section is replaced with an empty one; the roles are still validated.
      if (this.Items == null)
      {
        this.Items = new SerializationModuleConfigurationItems();
      }

      // Both sets ignore case, so "Content" and "content" count as the same name, and likewise for
      // paths.
      HashSet<string> subtreeNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      HashSet<string> physicalPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

      foreach (FilesystemTreeSpec subtreeConfiguration in this.Items.Includes)
      {
        try
        {
          // Each include is validated before the duplicate checks, so a malformed include fails
          // first.
          subtreeConfiguration.Validate();
        }
        catch (InvalidConfigurationException e)
        {
          throw new InvalidConfigurationException("Error validating rules for module " + this.Namespace + ": " + Environment.NewLine +
                                                  e.Message + " " + Environment.NewLine +
                                                  "  in " + this.SourceIdentifier, e);
        }
        if (subtreeNames.Contains(subtreeConfiguration.Name))
        {
          throw new InvalidConfigurationException("SerializationModuleConfiguration: Module " + this.Namespace + " includes two subtrees named " + subtreeConfiguration.Name + ". Names must be unique within a module. " + Environment.NewLine +
                                                  "  in " + this.SourceIdentifier);
        }

        subtreeNames.Add(subtreeConfiguration.Name);

        if (physicalPaths.Contains(subtreeConfiguration.PhysicalPath))
        {
          throw new InvalidConfigurationException("SerializationModuleConfiguration: Module " + this.Namespace + " includes two subtrees with physical path " + subtreeConfiguration.PhysicalPath + ". Physical paths must be unique. " + Environment.NewLine +
                                                  "  in " + this.SourceIdentifier);
        }

        physicalPaths.Add(subtreeConfiguration.PhysicalPath);
      }

      // ExcludedFields never returns null, so this runs even when no fields are excluded.
      this.FieldsExcludesValidation(this.Items.ExcludedFields);
      this.RolesValidation();
    }

    private void FieldsExcludesValidation(IEnumerable<FieldFilter> fieldsFilter)
    {
      HashSet<Guid> fieldExcludesIds = new HashSet<Guid>();

      foreach (FieldFilter fieldFilter in fieldsFilter)
      {
        // Every excluded field id must parse as a Guid.
        if(!Guid.TryParse(fieldFilter.FieldId, out var fieldExcludeId))
        {
          throw new InvalidConfigurationException($"SerializationModuleConfiguration: Module {this.Namespace} FieldsFilter excludes contains invalid Guid {fieldFilter.FieldId}. " + Environment.NewLine +
                                                  $" in {this.SourceIdentifier}");
        }
        
        // Duplicates are found on the parsed Guid, so the same id written with or without braces,
        // or in different letter case, still counts as a duplicate.
        if (fieldExcludesIds.Contains(fieldExcludeId))
        {
          throw new InvalidConfigurationException("SerializationModuleConfiguration: Module " + this.Namespace + " FieldsFilter excludes contains duplicated field ids " + fieldFilter.FieldId + ". Id must be unique within a module. " + Environment.NewLine +
                                                  "  in " + this.SourceIdentifier);
        }

        fieldExcludesIds.Add(fieldExcludeId);
      }
    }

    private void RolesValidation()
    {
      HashSet<string> roleNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

      foreach (RolePredicateItem role in this.Roles)
      {
        try
        {
          role.Validate();
        }
        catch (InvalidConfigurationException e)
        {
          throw new InvalidConfigurationException("Error validating rules for role " + this.Namespace + ": " + Environment.NewLine +
                                                  e.Message + " " + Environment.NewLine +
                                                  "  in " + this.SourceIdentifier, e);
        }
        // Two roles clash when their ToString texts match ignoring case.
        if (roleNames.Contains(role.ToString()))
        {
          throw new InvalidConfigurationException($"{nameof(SerializationModuleConfiguration)}: Module {this.Namespace} includes two roles named {role}. Names must be unique within a module. " + Environment.NewLine +
                                                  "  in " + this.SourceIdentifier);
        }

        roleNames.Add(role.ToString());

      }
    }
  }
}
