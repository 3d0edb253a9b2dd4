/*
 * Reads module configurations matched by glob patterns under a root directory and deserializes
 * each as T, a ModuleConfiguration subtype.
 */
using Newtonsoft.Json;
using Sitecore.DevEx.Configuration.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Sitecore.DevEx.Configuration
{
  public interface IModuleGlobResolver
  {
    /// <summary>
    /// Serializer settings may be null and the cancellation token may be omitted.
    /// </summary>
    Task<IReadOnlyList<T>> ReadModules<T>(
        string globRootDirectory,
        IReadOnlyList<string> moduleGlobs,
        JsonSerializerSettings serializerSettings = null,
        CancellationToken cancellationToken = default
    )
        where T : ModuleConfiguration;
  }
}
