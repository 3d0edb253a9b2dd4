using System;
using Newtonsoft.Json;
using Sitecore.DevEx.Serialization.Models;

namespace Sitecore.DevEx.Serialization
{
  /// <summary>
  /// Writes an <see cref="ItemPath"/> as its path string and reads it back.
  /// </summary>
  public class JsonItemPathConverter : JsonConverter<ItemPath>
  {
    public override void WriteJson(JsonWriter writer, ItemPath value, JsonSerializer serializer)
    {
      writer.WriteValue(value?.ToPathString());
    }

    public override ItemPath ReadJson(JsonReader reader, Type objectType, ItemPath existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
      return reader.Value is string path ? ItemPath.FromPathString(path) : null;
    }
  }
}
