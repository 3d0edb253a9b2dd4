/*
 * Loads the root sitecore.json under a folder and each module file its globs match, both through
 * the file cache, and keeps the parsed models for lookup by path. Initialize stores the root
 * folder and then parses, so it must come before any direct ParseConfiguration call. The root
 * callback parses the globs, expands them on disk, reuses an existing module object with the same
 * path or creates one, parses each module file through the cache, and then swaps in the new module
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.FileSystemGlobbing;
using SYMENIA.PermissiveParser.Contracts;
using SYMENIA.PermissiveParser.Models;

namespace SYMENIA.PermissiveParser
{
    public class SYMENIAConfigurationParser<TRootConfig, TModuleConfig> : ISVSConfigurationParser<TRootConfig>
        where TRootConfig : RootConfig, new()
        where TModuleConfig : ModuleConfig, new()
    {
        protected string _sicRootFolder;
        protected TRootConfig _rootConfig;
        protected ISVSStructureFileCache _fileCache;

        public TRootConfig RootConfiguration => this._rootConfig;

        public SYMENIAConfigurationParser(ISVSStructureFileCache fileCache)
        {
            this._fileCache = fileCache;
            // Creating the root model here keeps RootConfiguration non-null before Initialize; its
            // empty module list makes lookups return null until parsing.
            this._rootConfig = new TRootConfig();
        }

        public void Initialize(string sicRootFolder)
        {
            this._sicRootFolder = sicRootFolder;

            this.ParseConfiguration();
        }

        public void ParseConfiguration()
        {
            // Path.Combine throws on a null folder, so this needs the folder stored by Initialize.
            string sitecoreRootFilePath = Path.Combine(this._sicRootFolder, "sitecore.json");

            _fileCache.CacheFileAndParse(sitecoreRootFilePath, contents =>
            {
                // A fresh list means modules no longer matched by any glob drop out when it
                // replaces the old one below.
                List<ModuleConfig> modules = new List<ModuleConfig>();

                // Now, process the root file (which can also specify modules)...
                _rootConfig.ParseJSON(contents);

                // Now, get all the module JSON file globs listed in the root file...
                var moduleFilePaths = this.GetFilesFromGlobs(this._sicRootFolder, this._rootConfig.ModuleConfigurationGlobs);

                // Now, process each of the module JSON files...
                foreach (string moduleFilePath in moduleFilePaths)
                {
                    // See if we already have the module info created...
                    var moduleInfo = _rootConfig.Modules.Where(m => m.ParsedFilePath == moduleFilePath).FirstOrDefault();

                    // Reuse is found by exact, case-sensitive path match, keeping one instance per
                    // file across reparses; new ones are created as TModuleConfig so its ParseJSON
                    // override runs.
                    if (moduleInfo == null)
                    {
                        // If not, then create it...
                        moduleInfo = new TModuleConfig
                        {
                            ParsedFilePath = moduleFilePath
                        };
                    }

                    // Process the JSON file, and let the ModuleInfo class process it...
                    this.ParseModuleFile(moduleInfo);

                    // Add this parsed module to the list...
                    modules.Add(moduleInfo);
                }

                // Update the root module list
                this._rootConfig.Modules = modules;
                // Set only after all modules are handled, inside the callback.
                this._rootConfig.ParsedFilePath = sitecoreRootFilePath;
            });
        }

        /// <summary>
        /// Registers the module file with the cache using a callback that parses into this same
        /// instance.
        /// </summary>
        private void ParseModuleFile(ModuleConfig moduleInfo)
        {
            this._fileCache.CacheFileAndParse(moduleInfo.ParsedFilePath, contents =>
            {
                moduleInfo.ParseJSON(contents);
            });
        }

        public IParsedInfo GetParsedObjectForFile(string filePath)
        {
            // Transform to all lower-case...
            filePath = filePath.ToLowerInvariant();

            foreach (var module in this._rootConfig.Modules)
            {
                // Both sides are lower-cased, so this lookup ignores case while the reuse check in
                // ParseConfiguration does not; only module files are searched, never the root
                // file.
                if (module.ParsedFilePath.ToLowerInvariant() == filePath)
                {
                    return module;
                }
            }

            return null;
        }

        private IEnumerable<string> GetFilesFromGlobs(string globRoot, IList<string> moduleConfigurationGlobs)
        {
            // Ignoring case lets a pattern match file names whatever their casing.
            Matcher matcher = new Matcher(StringComparison.OrdinalIgnoreCase);

            foreach (var glob in moduleConfigurationGlobs.ToList())
            {
                // With no globs there are no includes, so nothing matches and the module list ends
                // up empty.
                matcher.AddInclude(glob);
            }

            // Matched paths are relative with forward slashes; they are switched to the platform
            // separator and joined to the root, so "src/x.module.json" under "root" becomes
            // "root/src/x.module.json" on Unix. ToArray runs the match once, so enumerating the
            // result again does not rescan the disk.
            return matcher.Execute(
                        new Microsoft.Extensions.FileSystemGlobbing.Abstractions.DirectoryInfoWrapper(
                            new DirectoryInfo(globRoot)
                        )
                    )
                    .Files
                    .Select(f => Path.Combine(globRoot, f.Path.Replace('/', Path.DirectorySeparatorChar)))
                    .ToArray();
        }
    }
}
