/*
 * Orders module configurations so that each module comes after the modules it references, after
 * first turning wildcard references into concrete module dependencies. ResolveDependencies matches
 * each module's reference expressions against every module namespace in the collection. It then
 * overwrites the module's References with the matched namespaces and logs any expression that
 * matched nothing. The ordering pass dequeues modules one at a time, places a module once all its
 * dependencies are placed, and re-queues it otherwise. A cap on total dequeues ends the pass, and
 * anything still queued raises ModuleDependencyException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Sitecore.DevEx.Serialization.Client.Comparison;
using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Serialization.Client.Configuration
{
  public class ModuleDependencyResolver
  {
    /// <summary>
    /// The cap counts dequeues across the whole sort, not per module. For example, modules queued
    /// as C, B, A, where C needs B and B needs A, take 3+2+1 = 6 dequeues to place.
    /// </summary>
    private const int _maxIterations = 20000;
    private readonly ILogger<ModuleDependencyResolver> _logger;

    public ModuleDependencyResolver(ILogger<ModuleDependencyResolver> logger)
    {
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public virtual IEnumerable<SerializationModuleConfiguration> OrderByDependenciesAndResolveWildcards(SerializationModuleConfigurationCollection configurations)
    {
      configurations.ThrowIfNull(nameof(configurations));

      // Dependencies are resolved for every module before ordering starts, so References are
      // already rewritten even if the sort later throws.
      Queue<ConfigItem> queue = new Queue<ConfigItem>(configurations.Select(config => ResolveDependencies(config, configurations)));
      HashSet<string> added = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      List<SerializationModuleConfiguration> sortedConfigs = [];

      int i = 0;
      while (queue.Count > 0 && i < _maxIterations)
      {
        i++;

        // A module that has to wait goes to the back, so it is retried only after every other
        // queued module has had a turn.
        var configItem = queue.Dequeue();
        // Dependencies are matched by namespace, ignoring case. A module with no dependencies is
        // placed on first sight.
        if (configItem.Dependencies.All(dep => added.Contains(dep.Namespace)))
        {
          sortedConfigs.Add(configItem.Config);
          added.Add(configItem.Config.Namespace);
        }
        else
        {
          queue.Enqueue(configItem);
        }
      }

      // Modules left in the queue when the cap is hit are in a loop.
      if (queue.Count > 0)
      {
        // Each dependency is itself a queued module, so whatever remains here is a loop or depends
        // on one; all of them are listed.
        throw new ModuleDependencyException("There is a dependency loop in your module dependencies. Unresolved modules: " + string.Join(", ", queue.Select(x => x.Config.Namespace)));
      }

      return sortedConfigs;
    }

    /// <summary>
    /// A wildcard reference can match several modules, and a module matched by two references is
    /// added only once. For example, "Foundation.*" against Foundation.A and Foundation.B yields
    /// both as dependencies.
    /// </summary>
    private ConfigItem ResolveDependencies(SerializationModuleConfiguration moduleConfiguration, SerializationModuleConfigurationCollection allModuleConfigurations)
    {
      List<SerializationModuleConfiguration> dependencies = new List<SerializationModuleConfiguration>();
      // Tracks references that matched nothing; like the matching, it ignores case.
      HashSet<string> unmatchedReferences = new HashSet<string>(moduleConfiguration.References, StringComparer.OrdinalIgnoreCase);

      foreach (SerializationModuleConfiguration dependency in allModuleConfigurations)
      {
        foreach (string reference in moduleConfiguration.References)
        {
          // Namespaces match ignoring case, as the collection's duplicate check does. A module's
          // reference to itself is no dependency.
          if (WildcardUtility.IsWildcardMatch(dependency.Namespace, reference, ignoreCase: true))
          {
            if (!dependencies.Contains(dependency) && dependency != moduleConfiguration)
            {
              dependencies.Add(dependency);
            }
            // A reference that matches only the module itself still counts as matched, so it
            // raises no warning.
            unmatchedReferences.Remove(reference);
          }
        }
      }

      // Wildcards are replaced by the exact namespaces matched, with the module's own namespace
      // left out, so a later resolve matches these names directly.
      moduleConfiguration.References = [.. dependencies.Select(dep => dep.Namespace)];
      if(unmatchedReferences.Count > 0)
      {
        // References that match nothing are only logged; they do not stop the ordering.
        _logger.LogWarning("[" + moduleConfiguration.Namespace + "]: References expression(s) " + string.Join(", ", unmatchedReferences) + " did not match any modules part of this operation.");
      }

      return new ConfigItem(moduleConfiguration, dependencies);
    }

    /// <summary>
    /// Pairs a module with its resolved dependency list for the ordering queue.
    /// </summary>
    private class ConfigItem
    {
      public ConfigItem(SerializationModuleConfiguration config, IReadOnlyList<SerializationModuleConfiguration> dependencies)
      {
        Config = config;
        Dependencies = dependencies;
      }

      public SerializationModuleConfiguration Config { get; }

      public IReadOnlyList<SerializationModuleConfiguration> Dependencies { get; }
    }
  }
}
