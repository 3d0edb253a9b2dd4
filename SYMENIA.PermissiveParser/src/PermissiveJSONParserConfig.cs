using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SYMENIA.PermissiveParser
{
    /// <summary>
    /// Maps lower-cased property names to handlers. Each name may be registered only once, because
    /// Dictionary.Add throws on a duplicate.
    /// </summary>
    public class PermissiveJSONParserConfig
    {
        internal const string VALUE_CONST = "#value";

        /// <summary>
        /// Lookup in ProcessIfPossible lower-cases its key, so the keys stored here must be lower
        /// case as well.
        /// </summary>
        protected Dictionary<string, Action<JsonTextReader>> _processors = new Dictionary<string, Action<JsonTextReader>>();

        public PermissiveJSONParserConfig ProcessProperty(string propertyName, Action<object> processObject)
        {
            // Note: Add lower-case version of property name, because JSON (historically) isn't case-sensitive
            // for defining properties (but usually written with lower camel case).
            // This is cached ahead-of-time for processing performance.
            this._processors.Add(propertyName.ToLowerInvariant(), reader => { processObject(reader.Value); });

            return this;
        }

        public PermissiveJSONParserConfig ProcessLanguageProperty(string propertyName, Action<string/* language */, string/* value */> processLanguage)
        {
            // Accepts either a plain string or an object that maps language names to strings.
            this._processors.Add(propertyName.ToLowerInvariant(), reader => {
                if (reader.TokenType == JsonToken.StartObject)
                {
                    // This may have multiple language properties, so we need to process each...
                    while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                    {
                        if (reader.TokenType == JsonToken.PropertyName)
                        {
                            // Get the property name (language), which is the property
                            string language = reader.Value.ToString();

                            // Skip to the value...
                            do
                            {
                            }
                            while (reader.Read() && reader.TokenType != JsonToken.String && reader.TokenType != JsonToken.EndObject);

                            // Value is null if the object ends before a string turns up, so
                            // ToString throws here and the whole parse stops.
                            processLanguage(language, reader.Value.ToString());
                        }
                    }
                }
                else
                {
                    // Otherwise, it's just a plain string value (or null), so process it as such...
                    processLanguage(null, reader.Value?.ToString());
                }
            });

            return this;
        }

        public PermissiveJSONParserConfig ProcessValue(Action<object> processObject)
        {
            // The "#value" key is what ProcessToken uses for every token that is not a property
            // name, such as array elements.
            this._processors.Add(VALUE_CONST, reader => { processObject(reader.Value); });

            return this;
        }

        public PermissiveJSONParserConfig ProcessArrayElements(string propertyName, Action<PermissiveJSONParserConfig> processElement)
        {
            // The child handlers are built once, when this method is called, and every element of
            // the array is processed through them.
            PermissiveJSONParserConfig childConfigProcessor = new PermissiveJSONParserConfig();

            processElement(childConfigProcessor);

            this._processors.Add(propertyName.ToLowerInvariant(), reader =>
            {
                // The next token should be the start of the array...
                if (reader.TokenType == JsonToken.StartArray)
                {
                    // We need to read through the properties, until we reach the end of the array...
                    while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                    {
                        // An element that is an object or array is skipped with its children;
                        // only plain values reach the "#value" handler.
                        PermissiveJSONParser.ProcessToken(reader, childConfigProcessor);
                    }
                }
            });

            return this;
        }

        // Internal...
        public void ProcessIfPossible(JsonTextReader reader, string propertyName)
        {
            // A plain value is already the current token; containers never reach a "#value" handler.
            bool isValue = propertyName == VALUE_CONST;
            bool isContainer = reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray;

            // Try to find the registered reader for the specified property name...
            if (!(isValue && isContainer) && this._processors.TryGetValue(propertyName.ToLowerInvariant(), out var processor))
            {
                // But, we still need to "read" the first token, to actually have the value...
                // Note: The reader will be at the end of this; for example, if the config is processing
                // a "start object", it will end when the "end object" token is reached.
                if (isValue || reader.Read())
                {
                    processor(reader);
                    return;
                }
            }
            else
            {
                // We need to skip this token and any children it may have...
                // After a property name, the next token is its value or the start of an object/array;
                // a plain value is already the current token, so nothing after it is consumed.
                if (!isValue)
                {
                    reader.Read();
                }

                // Only objects are counted in this loop, so arrays nested inside them are passed
                // over along with everything else.
                if (reader.TokenType == JsonToken.StartObject)
                {
                    // We need to keep reading until we find a "matching" closing tag to the one that's opening
                    // right here (which may have children of its own)...
                    int countOfUnknownObjects = 1;

                    // We need to watch for an "EndObject", as well as any nested "StartObject" to count extra...
                    while (countOfUnknownObjects != 0 && reader.Read())
                    {
                        if (reader.TokenType == JsonToken.EndObject)
                        {
                            countOfUnknownObjects--;
                        }
                        else if (reader.TokenType == JsonToken.StartObject)
                        {
                            countOfUnknownObjects++;
                        }
                    }
                }
                else if (reader.TokenType == JsonToken.StartArray)
                {
                    // Same as object handling above, but handle array start/end content...
                    int countOfUnknownObjects = 1;

                    while (countOfUnknownObjects != 0 && reader.Read())
                    {
                        if (reader.TokenType == JsonToken.EndArray)
                        {
                            countOfUnknownObjects--;
                        }
                        else if (reader.TokenType == JsonToken.StartArray)
                        {
                            countOfUnknownObjects++;
                        }
                    }
                }
            }
        }
    }
}
