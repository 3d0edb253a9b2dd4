using System;
using Newtonsoft.Json;

namespace Sitecore.DevEx.JsonSettings
{
  /// <summary>
  /// Reads a value declared as <typeparamref name="TInterface"/> into a new
  /// <typeparamref name="TImplementation"/>. Writing uses the value's own type.
  /// </summary>
  public class JsonInterfaceConverter<TInterface, TImplementation> : JsonConverter
    where TImplementation : TInterface
  {
    public override bool CanWrite => false;

    public override bool CanConvert(Type objectType) => objectType == typeof(TInterface);

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
      => serializer.Deserialize<TImplementation>(reader);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
      => throw new NotSupportedException();
  }
}
