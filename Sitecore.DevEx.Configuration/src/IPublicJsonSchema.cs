namespace Sitecore.DevEx.Configuration
{
  /// <summary>
  /// Marks a type whose JSON schema is published into .sitecore/schemas (see
  /// ContainerExtensions.AddPublicJsonSchema).
  /// </summary>
  public interface IPublicJsonSchema
  {
  }

  /// <summary>
  /// Marks a type that adds its members to the module file schema (see
  /// ContainerExtensions.AddModuleFileJsonSchemaPart).
  /// </summary>
  public interface IModuleFileJsonSchemaPart
  {
  }
}
