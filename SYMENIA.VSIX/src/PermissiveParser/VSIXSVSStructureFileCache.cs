/*
 * Each cached configuration file has a parser and a FileSystemWatcher filtered to that one file.
 * Serialization folders have a separate watcher map, and their changes are reported to a
 * caller-supplied action. One lock guards both dictionaries. Parsers run outside the lock, and
 * every watcher callback is moved to the UI thread first. CacheFileAndParse registers a file and
 * parses it at once. RemoveFileFromCache or a file deletion disposes its watcher. Dispose releases
 * every watcher in both maps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.PermissiveParser.Contracts;
using SYMENIA.VSIX.PermissiveParser.Events;

namespace SYMENIA.VSIX.PermissiveParser
{
    /// <summary>
    /// Keeps each configuration file's parser and watches the file: a change parses it again, a deletion
    /// drops it and raises FileDeleted. Serialization folders are watched separately for their callers.
    /// </summary>
    internal class VSIXSVSStructureFileCache : IVSIXSVSStructureFileCache, IDisposable
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Keys ignore case, so "C:\A\sitecore.json" and "c:\a\SITECORE.JSON" share one entry and
        /// one watcher.
        /// </summary>
        private readonly Dictionary<string, (Action<string> Parser, FileSystemWatcher Watcher)> _files =
            new Dictionary<string, (Action<string>, FileSystemWatcher)>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, FileSystemWatcher> _folders = new Dictionary<string, FileSystemWatcher>(StringComparer.OrdinalIgnoreCase);

        public event FileDeletedEventHandler FileDeleted;

        public void CacheFileAndParse(string filePath, Action<string> fileParser)
        {
            lock (_lock)
            {
                // Caching a path again replaces only its parser and keeps the existing watcher, so
                // no second watcher is created.
                if (_files.TryGetValue(filePath, out var entry))
                {
                    _files[filePath] = (fileParser, entry.Watcher);
                }
                else
                {
                    // The filter is the file name, so only that file raises events. filePath must
                    // include a folder, or its directory name is empty and the watcher cannot be
                    // created.
                    var watcher = new FileSystemWatcher(Path.GetDirectoryName(filePath), Path.GetFileName(filePath))
                    {
                        NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size,
                    };
                    // Each callback refreshes the cached path, not the path in the event, and a
                    // rename onto the name ends in the same parse.
                    watcher.Changed += (s, e) => OnUIThread(() => RefreshFile(filePath));
                    watcher.Created += (s, e) => OnUIThread(() => RefreshFile(filePath));
                    watcher.Renamed += (s, e) => OnUIThread(() => RefreshFile(filePath));
                    // A deletion drops the entry and disposes its watcher before FileDeleted is
                    // raised.
                    watcher.Deleted += (s, e) => OnUIThread(() => OnDeleted(filePath));
                    watcher.EnableRaisingEvents = true;
                    _files[filePath] = (fileParser, watcher);
                }
            }
            // Parses once now, outside the lock. If the file does not exist yet, RefreshFile
            // returns, and the watcher's Created event parses it later.
            RefreshFile(filePath);
        }

        public void RemoveFileFromCache(string filePath)
        {
            lock (_lock)
            {
                if (_files.TryGetValue(filePath, out var entry))
                {
                    // Disposing the watcher stops further events. A callback already queued on the
                    // UI thread then finds no entry in RefreshFile and returns.
                    entry.Watcher.Dispose();
                    _files.Remove(filePath);
                }
            }
        }

        public void RefreshFile(string filePath)
        {
            Action<string> parser;
            lock (_lock)
            {
                // An unknown path or a missing file means no parse. The parser is taken under the
                // lock but called after it is released, so a slow parse does not block the other
                // callers.
                if (!_files.TryGetValue(filePath, out var entry) || !File.Exists(filePath))
                {
                    return;
                }
                parser = entry.Parser;
            }
            parser(ReadShared(filePath));
        }

        public void WatchSerializedFileDirectory(string directoryPath, Action<string> changeAction)
        {
            lock (_lock)
            {
                // A folder that is already watched, or that does not exist, is ignored without
                // error.
                if (_folders.ContainsKey(directoryPath) || !Directory.Exists(directoryPath))
                {
                    return;
                }
                var watcher = new FileSystemWatcher(directoryPath) { IncludeSubdirectories = true };
                // The action receives the containing folder in upper case: a change to
                // "C:\s\Items\a.yml" reports "C:\S\ITEMS".
                FileSystemEventHandler changed = (s, e) => OnUIThread(() => changeAction(Path.GetDirectoryName(e.FullPath).ToUpperInvariant()));
                watcher.Changed += changed;
                watcher.Created += changed;
                watcher.Deleted += changed;
                // Rename events need their own handler signature; they report the folder of the
                // new path.
                watcher.Renamed += (s, e) => OnUIThread(() => changeAction(Path.GetDirectoryName(e.FullPath).ToUpperInvariant()));
                watcher.EnableRaisingEvents = true;
                _folders[directoryPath] = watcher;
            }
        }

        public void UnWatchSerializedFileDirectory(string directoryPath)
        {
            lock (_lock)
            {
                if (_folders.TryGetValue(directoryPath, out var watcher))
                {
                    watcher.Dispose();
                    _folders.Remove(directoryPath);
                }
            }
        }

        public void UnWatchAllSerializationDirectories()
        {
            lock (_lock)
            {
                foreach (var watcher in _folders.Values)
                {
                    watcher.Dispose();
                }
                _folders.Clear();
            }
        }

        public void Dispose()
        {
            // Folder watchers are released first, then file watchers, each under the lock.
            UnWatchAllSerializationDirectories();
            lock (_lock)
            {
                foreach (var entry in _files.Values)
                {
                    entry.Watcher.Dispose();
                }
                _files.Clear();
            }
        }

        private void OnDeleted(string filePath)
        {
            RemoveFileFromCache(filePath);
            // Raised on the UI thread, after the entry is gone, so a handler that caches the path
            // again gets a fresh watcher.
            FileDeleted?.Invoke(this, new FileDeletedEventArgs(filePath));
        }

        /// <summary>
        /// Watcher events arrive on pool threads; their callbacks change bound view models and may ask the user.
        /// </summary>
        private static void OnUIThread(Action action)
        {
            // Fire and forget: the caller returns at once, and the action runs later on the main
            // thread.
            _ = ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                action();
            });
        }

        /// <summary>
        /// Reads while an editor may still hold the file open for writing.
        /// </summary>
        private static string ReadShared(string filePath)
        {
            // Sharing ReadWrite and Delete lets the read open a file that another process holds
            // open for writing or deleting.
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
