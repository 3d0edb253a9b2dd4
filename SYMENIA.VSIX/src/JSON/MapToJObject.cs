using System;
using System.Collections.Generic;
using System.Linq;
using SYMENIA.VSIX.Extensions;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using Newtonsoft.Json.Linq;

namespace SYMENIA.VSIX.JSON
{
    /// <summary>
    /// Writes object state into a JObject through queued operations, the reverse of MapFromJObject.
    /// </summary>
    public static class MapToJObject
    {
        /// <summary>
        /// Used to take a data structure and put the data from it into an object
        /// It is the inverse process to <seealso cref="MapFromJObject"/>
        /// </summary>
        /// <param name="parsedObject">The parsed JSON</param>
        /// <param name="mapper">Takes an <seealso cref="MapToJObjectConfig"/> object to handle the mapping</param>
        public static void Process(JObject parsedObject, Action<MapToJObjectConfig> mapper)
        {
            Microsoft.Assumes.NotNull(mapper);

            // No null check on the target here, unlike MapFromJObject; a null target fails when an
            // operation runs.
            var config = new MapToJObjectConfig(parsedObject);
            mapper(config);
            while (config.HasNext())
            {
                config.ProcessNext();
            }
        }
    }

    /// <summary>
    /// Each queued operation returns whether it left data behind, so empty parent containers can be
    /// pruned.
    /// </summary>
    public class MapToJObjectConfig
    {
        /// <summary>
        /// The JSON data to put the mapped object
        /// </summary>
        private JObject _jsonTarget = null;

        /// <summary>
        /// The queue of operations to perform on <seealso cref="_jsonTarget"/>
        /// They operate in a first created first processed order.
        /// The operations are added to the queue when you call 
        /// <see cref="MapToJObjectConfig"/> methods.
        /// The methods to iterate through the queue can be found in <see cref="MapToJObjectConfig"/>
        /// </summary>
        private Queue<Func<JObject, bool>> _operationQueue = new Queue<Func<JObject, bool>>();

        public MapToJObjectConfig(JObject objectToMap)
        {
            _jsonTarget = objectToMap;
        }

        /// <summary>
        /// Similar to <seealso cref="System.Collections.IEnumerator.MoveNext"/>
        /// </summary>
        /// <returns>If there's another operation to process</returns>
        internal bool HasNext()
        {
            return _operationQueue.Any();
        }

        /// <summary>
        /// Pulls the next operation off the queue and processes it
        /// </summary>
        /// <returns>Whether it created a new JToken in the process.</returns>
        internal bool ProcessNext()
        {
            return _operationQueue.Dequeue()(_jsonTarget);
        }

        internal MapToJObjectConfig Map(string propertyName, string stringValue)
        {
            _operationQueue.Enqueue(jsonTarget =>
            {
                // Null or empty strings delete the property instead of writing "".
                if (string.IsNullOrEmpty(stringValue))
                {
                    jsonTarget.Remove(propertyName);
                    return false;
                }
                jsonTarget[propertyName] = stringValue;
                return true;
            });
            return this;
        }

        internal MapToJObjectConfig Map(string propertyName, int? nullableInt)
        {
            // Numbers are written as strings, so 5 becomes "5" in the JSON, and null deletes the
            // property.
            return Map(propertyName, nullableInt?.ToString());
        }

        internal MapToJObjectConfig Map(string propertyName, IEnumerable<string> stringArray)
        {
            _operationQueue.Enqueue(jsonTarget =>
            {
                if (stringArray.Any())
                {
                    // An existing array is reused and cleared so that its position in the file is
                    // kept.
                    if (!(jsonTarget[propertyName] is JArray jsonArray))
                    {
                        jsonArray = new JArray();
                        jsonTarget[propertyName] = jsonArray;
                    }
                    else
                    {
                        jsonArray.Clear();
                    }

                    foreach (var s in stringArray)
                    {
                        jsonArray.Add(s);
                    }

                    return true;
                }
                else
                {
                    jsonTarget.Remove(propertyName);
                    return false;
                }
            });
            return this;
        }

        internal MapToJObjectConfig Map<T>(string propertyName, IEnumerable<T> collection,
            Func<T, JToken> getElementToken)
        {
            _operationQueue.Enqueue(jsonTarget =>
            {
                if (collection.Any())
                {
                    // The cleared array is refilled only with non-null tokens from
                    // getElementToken.
                    if (!(jsonTarget[propertyName] is JArray jsonArray))
                    {
                        jsonArray = new JArray();
                        jsonTarget[propertyName] = jsonArray;
                    }
                    else
                    {
                        jsonArray.Clear();
                    }

                    foreach (var element in collection)
                    {
                        var elementToken = getElementToken(element);
                        if(elementToken != null)
                        { 
                            jsonArray.Add(elementToken);
                        }
                    }

                    // if we cleared all the objects, remove the element
                    if (jsonArray.Any())
                    {
                        return true;
                    }
                }

                jsonTarget.Remove(propertyName);
                return false;

            });
            return this;
        }

        /// <summary>
        /// Map the <paramref name="mappableObjectArray"/> to a Jarray in the json file
        /// </summary>
        /// <param name="propertyName">The name of the property to store the Array in the JSON file</param>
        /// <param name="mappableObjectArray">The source array to process</param>
        /// <returns>The original config in the JSON file for round-trip parsers</returns>
        internal MapToJObjectConfig Map(string propertyName,
            IEnumerable<ISVSConfigMapper<JObject>> mappableObjectArray)
        {
            _operationQueue.Enqueue(jsonTarget =>
            {
                if (mappableObjectArray.Any())
                {
                    if (!(jsonTarget[propertyName] is JArray jsonArray))
                    {
                        jsonArray = new JArray();
                        jsonTarget[propertyName] = jsonArray;
                    }
                    else
                    {
                        jsonArray.Clear();
                    }

                    foreach (var ObjectInArray in mappableObjectArray)
                    {
                        // Each object pushes its state into OriginalObject before that object is
                        // added to the array.
                        ObjectInArray.UnMapSICConfigObject();
                        jsonArray.Add(ObjectInArray.OriginalObject);
                    }

                    return true;
                }
                else
                {
                    jsonTarget.Remove(propertyName);
                    return false;
                }
            });
            return this;
        }

        /// <summary>
        /// Maps the values written by <paramref name="mapper"/> to a jobject in the json file
        /// </summary>
        /// <param name="propertyName">The name of the property to store the object in the JSON file</param>
        /// <param name="mapper">Takes an <seealso cref="MapToJObjectConfig"/> object to handle the mapping</param>
        /// <returns>The original config in the JSON file for round-trip parsers</returns>
        internal MapToJObjectConfig Map(string propertyName, Action<MapToJObjectConfig> mapper)
        {
            _operationQueue.Enqueue(jsonTarget =>
            {
                // The nested object is created beforehand so the child mapper has somewhere to
                // write.
                if (!(jsonTarget[propertyName] is JObject jsonObject))
                {
                    jsonObject = new JObject();
                    jsonTarget[propertyName] = jsonObject;
                }

                var config = new MapToJObjectConfig(jsonObject);

                mapper(config);

                var elementAdded = false;
                while (config.HasNext())
                {
                    // OR-ed so that any single write keeps the container.
                    elementAdded |= config.ProcessNext();
                }

                // Remove the container object from the hierarchy if it is useless
                if (!elementAdded)
                {
                    // An object whose children all removed themselves is dropped, so no empty {}
                    // is left.
                    jsonTarget.Remove(propertyName);
                }

                return elementAdded;
            });
            return this;
        }

        /// <summary>
        /// Another round-trip parser for SYMENIAConfigMapper derived objects that encapsulate a single item
        /// that accepts a <seealso cref="IElementContainer"/> implementation as a <paramref name="mappableObjectArray"/>
        /// </summary>
        /// <param name="mappableObjectArray"></param>
        /// <returns>The original config in the JSON file for round-trip parsers</returns>
        internal MapToJObjectConfig Map(IElementContainer mappableObjectArray)
        {
            _operationQueue.Enqueue(jsonTarget =>
            {
                // Writes into the element's own OriginalObject; jsonTarget is not touched.
                if (mappableObjectArray is ISVSConfigMapper<JObject> configMapper)
                {
                    configMapper.UnMapSICConfigObject();
                    return true;
                }

                return false;
            });
            return this;
        }
    }
}
