/*
 * Builds the Newtonsoft settings that SitecoreApiClient's serializer is configured with.
 * Interface-typed item, language, field and role data are bound to concrete classes, so GraphQL
 * responses can deserialize into the serialization model interfaces. Enums are read and written as
 * snake-case strings, and item paths go through their own converter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Sitecore.DevEx.JsonSettings;
using Sitecore.DevEx.Serialization;
using Sitecore.DevEx.Serialization.Models;
using Sitecore.DevEx.Serialization.Models.Roles;
using System.Collections.Generic;

namespace Sitecore.DevEx.Core.Client.JsonSettingsStrategy
{
  public class ClientConfigurationStrategy : DefaultConfigurationStrategy
  {
    public override JsonSerializerSettings PrepareConfiguration()
    {
      // The settings object this base call returns is not used; the returned settings come only
      // from WithConverters below.
      base.PrepareConfiguration();
      // With SnakeCaseNamingStrategy, an enum value named ItemVersion is written as
      // "item_version". The true argument allows integer enum values to be read as well.
      return JsonSettingsProvider.WithConverters(
                              new List<JsonConverter>
                              {
                                new JsonInterfaceConverter<IItemVersion, GraphQl.Query.ScItemVersion>(),
                                new JsonInterfaceConverter<IItemLanguage, GraphQl.Query.ScItemLanguage>(),
                                new JsonInterfaceConverter<IItemFieldValue, GraphQl.Query.ScItemFieldValue>(),
                                new JsonInterfaceConverter<IRoleData, SerializedRoleData>(),
                                new StringEnumConverter(new SnakeCaseNamingStrategy(), true),
                                new JsonItemPathConverter()
                              },
                              true)
                              .BuildSettings();

    }
  }
}
