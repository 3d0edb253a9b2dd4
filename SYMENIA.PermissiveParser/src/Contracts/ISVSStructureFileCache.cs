/*
 * Declares how callers register a file path with a string-parsing callback, and remove it.
 */
using System;

namespace SYMENIA.PermissiveParser.Contracts
{
    public interface ISVSStructureFileCache
    {
        void CacheFileAndParse(string filePath, Action<string> fileParser);

        void RemoveFileFromCache(string filePath);
    }
}
