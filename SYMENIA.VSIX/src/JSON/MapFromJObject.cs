using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using Newtonsoft.Json.Linq;

namespace SYMENIA.VSIX.JSON
{
    /// <summary>
    /// Reads a JObject into objects through a queue of per-property operations.
    /// </summary>
    public static class MapFromJObject
    {
        /// <summary>
        /// Used to take an object and pull the data from it into other data structures
        /// It is the inverse process to <seealso cref="MapToJObject"/>
        /// </summary>
        /// <param name="parsedObject">The parsed JSON</param>
        /// <param name="mapper">Takes an <seealso cref="MapFromJObjectConfig"/> object to handle the mapping</param>
        internal static void Process(JObject parsedObject, Action<MapFromJObjectConfig> mapper)
        {
            // A null document is a no-op, but a null mapper is rejected.
            Microsoft.Assumes.NotNull(mapper);
            if (parsedObject is null)
            {
                return;
            }

            var config = new MapFromJObjectConfig(parsedObject);
            // The mapper only queues operations; nothing is read until the loop drains them in
            // order.
            mapper(config);
            while (config.HasNext())
            {
                config.ProcessNext();
            }
        }
    }

    /// <summary>
    /// Builder whose Map methods queue reads against one JSON object, run in the order they were
    /// added.
    /// </summary>
    public class MapFromJObjectConfig
    {
        /// <summary>
        /// The JSON data
        /// </summary>
        private JObject _jsonSource = null;

        /// <summary>
        /// The queue of operations to perform on <seealso cref="_jsonSource"/>
        /// They operate in a first created first processed order.
        /// The operations are added to the queue when you call 
        /// <see cref="MapFromJObjectConfig"/> methods.
        /// The methods to iterate through the queue can be found in <see cref="MapFromJObjectConfig"/>
        /// </summary>
        private Queue<Action<JObject>> _operationQueue = new Queue<Action<JObject>>();

        public MapFromJObjectConfig(JObject objectToMap)
        {
            _jsonSource = objectToMap;
        }

        /// <summary>
        /// Similar to <seealso cref="IEnumerator.MoveNext"/>
        /// </summary>
        /// <returns>If there's another operation to process</returns>
        internal bool HasNext()
        {
            // A null source reports no work, so queued operations are never run against null.
            if (_jsonSource is null)
            {
                return false;
            }

            return _operationQueue.Any();
        }

        /// <summary>
        /// Pulls the next operation off the queue and processes it
        /// </summary>
        internal void ProcessNext()
        {
            _operationQueue.Dequeue()(_jsonSource);
        }

        internal MapFromJObjectConfig MapString(string propertyName, Action<string> storeValue)
        {
            // A missing property yields null through the JToken string cast.
            _operationQueue.Enqueue(jsonTarget => storeValue((string)jsonTarget[propertyName]));
            return this;
        }

        internal MapFromJObjectConfig MapNullableInt(string propertyName, Action<int?> storeValue)
        {
            // Missing or null maps to null; a non-numeric value throws from the cast.
            _operationQueue.Enqueue(jsonTarget => storeValue((int?)jsonTarget[propertyName]));
            return this;
        }

        internal MapFromJObjectConfig MapEnum<TEnum>(string propertyName, Action<TEnum> storeValue) where TEnum: struct
        {
            _operationQueue.Enqueue(jsonTarget =>
            {
                TEnum enumValue = default(TEnum);
                // A failed or missing parse leaves default(TEnum), which is then stored anyway.
                Enum.TryParse((string)jsonTarget[propertyName], out enumValue);
                storeValue(enumValue);
            });
            return this;
        }

        internal MapFromJObjectConfig MapNullableEnum<TEnum>(string propertyName, Action<TEnum?> storeValue) where TEnum : struct
        {
            _operationQueue.Enqueue(jsonTarget =>
            {
                // Unlike MapEnum, an unparsable value is stored as null rather than the default.
                if (Enum.TryParse((string)jsonTarget[propertyName], out TEnum enumValue))
                {
                    storeValue(enumValue);
                }
                else
                {
                    storeValue(null);
                }
            });
            return this;
        }


        internal MapFromJObjectConfig MapArray(string propertyName, Action<JToken> mapElement)
        {
            _operationQueue.Enqueue(jsonTarget =>
            {
                // A missing or non-array property leaves the target untouched and calls nothing.
                if (jsonTarget[propertyName] is JArray jarray)
                {
                    foreach(var element in jarray)
                    {
                        mapElement(element);
                    }
                }
            });
            return this;
        }

        internal MapFromJObjectConfig Map(string propertyName, IList<string> stringArray)
        {
            _operationQueue.Enqueue(jsonTarget =>
            {
                // this is going to throw away anything already in the array
                stringArray.Clear();

                // The list is cleared even when the property is missing, so absent JSON empties
                // it.
                if (jsonTarget[propertyName] is JArray jsonArray)
                {
                    foreach (var s in jsonArray.Select(val => (string)val))
                    {
                        // JTokens can return null
                        // You can't index into a JToken with a string, so it will throw
                        stringArray.Add(s);
                    }
                }
            });
            return this;
        }


        /// <summary>
        /// Map the config element at the given propertyName to the given <paramref name="mappableObjectArray"/>
        /// Updates the objects that are already present and removes those no longer found in the JSON file.
        /// Will allocate and map an object if necessary.
        /// </summary>
        /// <typeparam name="T">A IList that contains instances of <see cref="ISVSConfigMapper{JObject}"/></typeparam>
        /// <param name="propertyName">The name of the property in the JSON file to look for</param>
        /// <param name="mappableObjectArray">The IList to map objects into</param>
        /// <param name="allocate">Used to allocate a new object</param>
        /// <returns>The original config in the JSON file for round-trip parsers</returns>
        internal MapFromJObjectConfig Map<T>(string propertyName, T mappableObjectArray,
            Func<ISVSConfigMapper<JObject>> allocate) where T : IList
        {
            _operationQueue.Enqueue(jsonTarget =>
            {
                var requiresSorting = false;

                // A missing or non-array property changes nothing; existing items are neither
                // updated nor removed.
                if (jsonTarget[propertyName] is JArray jarray)
                {
                    // Starts as every existing item; each match is taken out, so what remains has
                    // no JSON counterpart.
                    var objectsToFree = new List<ISVSConfigMapper<JObject>>(mappableObjectArray.OfType<ISVSConfigMapper<JObject>>());

                    // Don’t clear the mappableObjectArray! That completely destroys the “already open” part of the Observable collection. 
                    // For instance, if you have an administrative tab open that is looking at that array, that UI Tab will be destroyed when you reload any
                    // external file (module or master file)

                    for (int index = 0; index != jarray.Count; index++)
                    {
                        var elementObject = jarray[index] as JObject;
                        // Non-object array entries are skipped but still use up an index, so
                        // ObjectOrder can have gaps.
                        if (elementObject is not null)
                        {
                            var found = false;

                            // The first item whose IsObjectFor matches claims the element; later
                            // matches are not checked.
                            foreach (var item in mappableObjectArray.OfType<ISVSConfigMapper<JObject>>())
                            {
                                if (item.IsObjectFor(elementObject))
                                {
                                    objectsToFree.Remove(item);
                                    item.MapSICConfigObject(elementObject);

                                    if (item is IOrderedObject orderedObject)
                                    {
                                        // We only sort here if we had to replace an item already mapped;
                                        // if we are allocating it here, it will be in the correct order
                                        requiresSorting = true;
                                        // The order is the element's index in the JSON array, for
                                        // example the third element gets 2.
                                        orderedObject.ObjectOrder = index;
                                    }

                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                var newObject = allocate();
                                newObject.MapSICConfigObject(elementObject);

                                if (newObject is IOrderedObject orderedObject)
                                {
                                    requiresSorting = true;
                                    orderedObject.ObjectOrder = index;
                                }

                                mappableObjectArray.Add(newObject);
                            }
                        }
                    }

                    // free the remaining items
                    foreach (var freeObject in objectsToFree)
                    {
                        mappableObjectArray.Remove(freeObject);
                        freeObject.CloseFrame();
                    }

                    if (requiresSorting)
                    {
                        // Items without IOrderedObject sort last because they get int.MaxValue.
                        var sorted = new List<ISVSConfigMapper<JObject>>(mappableObjectArray.OfType<ISVSConfigMapper<JObject>>()
                            .OrderBy(o => (o is IOrderedObject) ? ((IOrderedObject)o).ObjectOrder : int.MaxValue));

                        // Clear and re-add on the same list rather than replacing it, so anything
                        // bound to it keeps the reference.
                        mappableObjectArray.Clear();
                        sorted.ForEach(o =>
                        {
                            mappableObjectArray.Add(o);
                        });
                    }
                }
            });
            return this;
        }

        /// <summary>
        /// Maps the <seealso cref="DTO_Container"/> element as a Allocated IJSONMapper object
        /// If you pass no allocate method, this function won't allocate
        /// </summary>
        /// <param name="propertyName">The name of the property in the JSON file to look for</param>
        /// <param name="currentObject">The currently mapped object</param>
        /// <param name="allocate">The allocation method for the root object; optional</param>
        /// <param name="deleteContainer">The delete method to call when the jsonElement is removed from the json file</param>
        /// <returns>The config in the JSON file for round-trip parsers</returns>
        internal MapFromJObjectConfig MapContainer(string propertyName, ISVSConfigMapper<JObject> currentObject,
            Func<ISVSConfigMapper<JObject>> allocate, Action deleteContainer)
        {
            _operationQueue.Enqueue(jsonTarget =>
            {
                // The whole parent JSON is passed down, not the property value itself.
                if (jsonTarget[propertyName] is not null)
                {
                    if (currentObject is null)
                    {
                        // The new object is mapped but not stored here; allocate must attach it
                        // itself.
                        var newObject = allocate?.Invoke();
                        newObject?.MapSICConfigObject(jsonTarget);
                    }
                    else
                    {
                        currentObject.MapSICConfigObject(jsonTarget);
                    }
                }
                else
                {
                    // A missing property means the container was removed from the file.
                    deleteContainer();
                }
            });
            return this;
        }

        internal MapFromJObjectConfig MapObject(string propertyName, Action<MapFromJObjectConfig> mapper)
        {
            _operationQueue.Enqueue(jsonTarget =>
            {
                if (jsonTarget[propertyName] is JObject jObject)
                {
                    // Nested objects get their own queue, drained at once, so their reads finish
                    // before the next sibling operation.
                    var config = new MapFromJObjectConfig(jObject);
                    mapper(config);
                    while (config.HasNext())
                    {
                        config.ProcessNext();
                    }
                }
            });
            return this;
        }
    }
}
