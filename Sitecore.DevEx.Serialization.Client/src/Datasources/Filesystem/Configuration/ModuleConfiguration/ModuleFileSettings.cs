using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration.ModuleConfiguration
{
  /// <summary>
  /// How module files (*.module.json) are read and written: camelCase keys, enums by name and item
  /// paths as strings.
  /// </summary>
  public static class ModuleFileSettings
  {
    public static JsonSerializerSettings Create() => new JsonSerializerSettings
    {
      ContractResolver = new CamelCasePropertyNamesContractResolver(),
      Converters = new List<JsonConverter> { new StringEnumConverter(), new JsonItemPathConverter() },
      NullValueHandling = NullValueHandling.Ignore,
      Formatting = Newtonsoft.Json.Formatting.Indented
    };
  }
}
