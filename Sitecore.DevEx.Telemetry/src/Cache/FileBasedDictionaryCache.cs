/*
 * Keeps string pairs in memory and mirrors them to a JSON object file under .sitecore/.cache,
 * relative to the current working directory. The constructor loads the file once. After that,
 * reads come only from memory, and each change that alters the store rewrites the whole file
 * through Commit.
 */
using System.IO;
using System.Text.Json;
using System.Collections.Concurrent;
using Sitecore.DevEx.Telemetry.Cache.Abstraction;

namespace Sitecore.DevEx.Telemetry.Cache
{
    internal class FileBasedDictionaryCache : IDictionaryCache
    {
        private const string _cacheFileName = "dictionary.json";
        private static readonly string _cacheFileLocation = Path.Combine(".sitecore", ".cache");

        private readonly IFileManager _fileManager;
        private readonly string _cacheFilePath = Path.Combine(_cacheFileLocation, _cacheFileName);
        private readonly object _cacheLock = new object();

        private ConcurrentDictionary<string, string> _cache = new ConcurrentDictionary<string, string>();

        public FileBasedDictionaryCache(IFileManager fileManager)
        {
            _fileManager = fileManager;

            Initialize();
        }

        public bool TryGetValue(string key, out string value)
        {
            return _cache.TryGetValue(key, out value);
        }

        public void CreateEntry(string key, string value)
        {
            // An existing key is overwritten, and the file is rewritten even when the stored value
            // was already the same.
            _cache.AddOrUpdate(key, value, (_, _) => value);
            Commit();
        }

        public void Remove(string key)
        {
            // Removing a missing key changes nothing and skips the file write.
            if (_cache.TryRemove(key, out _))
            {
                Commit();
            }
        }

        public void Clear()
        {
            // Clear also empties the file, so the next load reads {} and starts empty.
            _cache = new ConcurrentDictionary<string, string>();
            Commit();
        }

        private void Initialize()
        {
            // A missing file leaves the empty dictionary from the field initializer. Only
            // JsonException is handled, so I/O errors while reading escape the constructor.
            if (_fileManager.Exist(_cacheFilePath))
            {
                var contents = _fileManager.ReadAllText(_cacheFilePath);
                // Malformed JSON or a null document leaves the cache empty.
                try
                {
                    _cache = JsonSerializer.Deserialize<ConcurrentDictionary<string, string>>(contents)
                        ?? new ConcurrentDictionary<string, string>();
                }
                catch (JsonException)
                {
                    _cache = new ConcurrentDictionary<string, string>();
                }
            }
        }

        private void Commit()
        {
            // lock added to protect against an exception that could be thrown when "Abort" signal is received
            lock (_cacheLock)
            {
                // Serialization and the write both run under the lock, so concurrent commits write
                // the file one after another.
                var contents = JsonSerializer.Serialize(_cache);
                // Creating the directory is harmless when it already exists and is needed before
                // the first write, because WriteAllText does not create folders.
                _fileManager.CreateDirectory(_cacheFileLocation);
                _fileManager.WriteAllText(_cacheFilePath, contents);
            }
        }
    }
}
