/*
 * String key-value store; implementations decide how and when entries persist.
 */
namespace Sitecore.DevEx.Telemetry.Cache
{
    internal interface IDictionaryCache
    {
        bool TryGetValue(string key, out string value);

        void CreateEntry(string key, string value);

        void Remove(string key);

        void Clear();
    }
}
