/*
 * Produces the JSON schemas published for the configuration files. GetPublicJsonSchemas generates
 * one schema from the runtime type of each registered IPublicJsonSchema. It then builds a combined
 * "ModuleFile" schema that joins ModuleConfiguration and every registered module-file fragment
 * through allOf. All schemas use the serializer settings of the JSON-schema configuration strategy
 * chosen in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NJsonSchema;
using NJsonSchema.Generation;
using Sitecore.DevEx.Configuration.JsonSettingsStrategy;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.JsonSettings;

namespace Sitecore.DevEx.Configuration
{
    public class PublicJsonSchemaManager
    {
        private readonly IReadOnlyList<IModuleFileJsonSchemaPart> _moduleFileSchemas;
        private readonly IReadOnlyList<IPublicJsonSchema> _schemas;
        private readonly ISerializer<Newtonsoft.Json.JsonSerializerSettings, Newtonsoft.Json.JsonConverter> _serializer;

        public PublicJsonSchemaManager(IEnumerable<IPublicJsonSchema> schemas, IEnumerable<IModuleFileJsonSchemaPart> moduleFileSchemas, ISerializer<Newtonsoft.Json.JsonSerializerSettings, Newtonsoft.Json.JsonConverter> serializer)
        {
            _moduleFileSchemas = moduleFileSchemas?.ToList() ?? throw new ArgumentNullException(nameof(moduleFileSchemas));
            _schemas = schemas?.ToList() ?? throw new ArgumentNullException(nameof(schemas));
            // The schema-specific strategy is selected once, so every schema generated later uses
            // those settings.
            _serializer = serializer.Configure<JsonSchemaConfigurationStrategy>();
        }

        /// <summary>
        /// Lazy iterator that yields one schema per registered schema type plus one ModuleFile
        /// schema; nothing is generated until the sequence is enumerated.
        /// </summary>
        public IEnumerable<JsonSchema> GetPublicJsonSchemas()
        {
            var jsonSettings = _serializer.GetSettings();

            // Reference-type properties are treated as non-nullable by default, and inherited
            // members are flattened into each schema instead of being referenced through base
            // schemas.
            var generator = new JsonSchemaGenerator(new JsonSchemaGeneratorSettings
            {
                SerializerSettings = jsonSettings,
                DefaultReferenceTypeNullHandling = ReferenceTypeNullHandling.NotNull,
                FlattenInheritanceHierarchy = true
            });

            foreach (IPublicJsonSchema schema in _schemas)
            {
                yield return generator.Generate(schema.GetType());
            }

            var moduleFileSchema = new JsonSchema
            {
                Title = "ModuleFile",
                Description = "Sitecore module definition file schema",
            };

            // Through allOf, a module file must satisfy the base module schema and every fragment
            // at the same time.
            moduleFileSchema.AllOf.Add(generator.Generate(typeof(ModuleConfiguration)));

            foreach (var moduleFragmentSchema in _moduleFileSchemas)
            {
                moduleFileSchema.AllOf.Add(generator.Generate(moduleFragmentSchema.GetType()));
            }

            yield return moduleFileSchema;
        }
    }
}
