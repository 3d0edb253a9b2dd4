using Newtonsoft.Json;
using System;
using System.IO;

namespace SYMENIA.PermissiveParser
{
    /// <summary>
    /// Walks JSON tokens and calls only the handlers registered for names it knows. Any exception
    /// stops parsing quietly, so values already handled stay set.
    /// </summary>
    public static class PermissiveJSONParser
    {
        public static void ProcessContents(string fileContents, Action<PermissiveJSONParserConfig> config)
        {
            try
            {
                PermissiveJSONParserConfig configProcessor = new PermissiveJSONParserConfig();
                // Handlers are registered before reading starts, so a duplicate registration fails
                // here and nothing is parsed.
                config(configProcessor);

                using (StringReader reader = new StringReader(fileContents))
                using (JsonTextReader jsonReader = new JsonTextReader(reader))
                {
                    // Read the root token "{" since we expect that.
                    jsonReader.Read();

                    // A root that is not an object, such as an array or empty text, yields no
                    // callbacks.
                    if (jsonReader.TokenType == JsonToken.StartObject)
                    {
                        ProcessTokens(jsonReader, configProcessor);
                    }
                }
            }
            catch (Exception)
            {
                // Parsing is permissive, so invalid content is ignored.
            }
        }

        /// <summary>
        /// Reads flatly to the end of input. Nested containers are consumed by their handler or
        /// skipped, so only top-level property names reach ProcessToken here.
        /// </summary>
        internal static void ProcessTokens(JsonTextReader reader, PermissiveJSONParserConfig configProcessor)
        {
            // Loop through the remaining tokens (note: this shouldn't require Read(), since we're within the bounds
            // of the root/file StartObject and EndObject tokens.
            while (reader.Read())
            {
                ProcessToken(reader, configProcessor);
            }
        }

        internal static void ProcessToken(JsonTextReader reader, PermissiveJSONParserConfig configProcessor)
        {
            // We should expect a property so that we can look it up in our config...
            if (reader.TokenType == JsonToken.PropertyName)
            {
                // A property name token that is not a string becomes null, and lower-casing it
                // throws, which ends parsing without an error.
                configProcessor.ProcessIfPossible(reader, reader.Value as string);
                return;
            }

            // Otherwise, this is a plain value (for example, an array element).
            configProcessor.ProcessIfPossible(reader, PermissiveJSONParserConfig.VALUE_CONST);
        }
    }
}
