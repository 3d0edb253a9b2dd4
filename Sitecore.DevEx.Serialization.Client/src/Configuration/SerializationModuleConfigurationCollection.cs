/*
 * Holds a list of module configurations that can be narrowed by include and exclude wildcard
 * patterns. CreateSubset takes the modules matching any include pattern, or all of them when none
 * is given, removes those matching any exclude pattern, and validates the result. Validate checks
 * each module and rejects namespaces that repeat ignoring case. It then replaces the internal list
 * with the dependency order from ModuleDependencyResolver, which also rewrites each module's
 * References. The list follows dependency order only after Validate has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Configuration;

namespace Sitecore.DevEx.Serialization.Client.Configuration
{
  public class SerializationModuleConfigurationCollection : IReadOnlyList<SerializationModuleConfiguration>
  {
    private readonly ILoggerFactory _loggerFactory;
    /// <summary>
    /// Not readonly because Validate swaps in the sorted list.
    /// </summary>
    private IList<SerializationModuleConfiguration> _moduleConfigurations;

    public SerializationModuleConfigurationCollection(IEnumerable<SerializationModuleConfiguration> moduleConfigurations,
                                                      ILoggerFactory loggerFactory)
    {
      _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
      // ToList builds a new list, but the configuration objects are shared with the caller, so
      // Validate's rewriting of References is visible to them.
      _moduleConfigurations = (moduleConfigurations ?? throw new ArgumentNullException(nameof(moduleConfigurations))).ToList();
    }

    public IEnumerator<SerializationModuleConfiguration> GetEnumerator()
    {
      return this._moduleConfigurations.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public int Count
    {
      get
      {
        return this._moduleConfigurations.Count;
      }
    }

    public SerializationModuleConfiguration this[int index]
    {
      get
      {
        return this._moduleConfigurations[index];
      }
      set
      {
        this._moduleConfigurations[index] = value;
      }
    }

    public SerializationModuleConfigurationCollection CreateSubset(IEnumerable<string> include = null, IEnumerable<string> exclude = null)
    {
      // A null pattern list counts as no patterns.
      List<string> includePatterns = include?.ToList() ?? new List<string>();
      List<string> excludePatterns = exclude?.ToList() ?? new List<string>();

      // Only modules whose namespace matches an include pattern are taken here; the modules they
      // reference are not added.
      List<SerializationModuleConfiguration> moduleConfigurationsToInclude = this.ResolveModuleConfigurationsAndDependencies(includePatterns);

      // exclude any modules matching any exclude expression
      foreach (string exclusion in excludePatterns)
      {
        // Exclusion runs after inclusion and matches case-sensitively. For example, include
        // "Project.*" with exclude "Project.Legacy" keeps Project.Site but drops Project.Legacy.
        moduleConfigurationsToInclude
        .RemoveAll(c => WildcardUtility.IsWildcardMatch(c.Namespace, exclusion, ignoreCase: false));
      }

      SerializationModuleConfigurationCollection subset = new SerializationModuleConfigurationCollection(moduleConfigurationsToInclude, _loggerFactory);
      // The subset is validated on its own, so a reference to a module left out of it draws a
      // warning and is dropped from References.
      subset.Validate();
      return subset;
    }

    public void Validate()
    {
      Dictionary<string, SerializationModuleConfiguration> moduleConfigurationMap = new Dictionary<string, SerializationModuleConfiguration>(StringComparer.OrdinalIgnoreCase);

      foreach (SerializationModuleConfiguration config in _moduleConfigurations)
      {
        config.Validate();
        // The comparison ignores case, so "Foo" and "foo" are treated as the same module and
        // rejected.
        if (moduleConfigurationMap.ContainsKey(config.Namespace))
        {
          throw new InvalidConfigurationException("The '" + config.Namespace + "' module configuration is defined twice. Found in " + config.SourceIdentifier + " and "
                                                  + moduleConfigurationMap[config.Namespace].SourceIdentifier + ".");
        }

        moduleConfigurationMap.Add(config.Namespace, config);
      }

      var moduleDependencyResolver = new ModuleDependencyResolver(_loggerFactory.CreateLogger<ModuleDependencyResolver>());
      // The list is replaced only if ordering succeeds; on a dependency loop it keeps its old
      // order.
      _moduleConfigurations = [.. moduleDependencyResolver.OrderByDependenciesAndResolveWildcards(this)];
    }

    private List<SerializationModuleConfiguration> ResolveModuleConfigurationsAndDependencies(IList<string> includeExpressions)
    {
      // With no include patterns, every module is returned in its current order.
      if (includeExpressions.Count == 0)
      {
        return new List<SerializationModuleConfiguration>(this);
      }

      List<SerializationModuleConfiguration> allConfigsInScope = new List<SerializationModuleConfiguration>();

      foreach (string expression in includeExpressions)
      {
        IEnumerable<SerializationModuleConfiguration> resolvedConfigs = this.ResolveModuleConfigurations(expression);

        foreach (SerializationModuleConfiguration config in resolvedConfigs)
        {
          // A module matched by several patterns appears once, at the place set by the first
          // pattern that matched it.
          if (!allConfigsInScope.Contains(config))
          {
            allConfigsInScope.Add(config);
          }
        }
      }

      return allConfigsInScope;
    }

    private IEnumerable<SerializationModuleConfiguration> ResolveModuleConfigurations(string includeExpression)
    {
      // Matching is case-sensitive, unlike the duplicate check in Validate.
      return this.Where(c => WildcardUtility.IsWildcardMatch(c.Namespace, includeExpression, ignoreCase: false));
    }
  }
}
