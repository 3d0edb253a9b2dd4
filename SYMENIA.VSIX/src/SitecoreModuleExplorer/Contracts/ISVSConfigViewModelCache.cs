/*
 * Contract for a cache of module explorer view models, with lookups for the root, a module by
 * document file name (asynchronous) and an environment by name. It also offers a refresh and
 * raises events when modules are added or removed.
 */
using System.Threading.Tasks;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using SYMENIA.VSIX.SitecoreModuleExplorer.Events;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Contracts
{
    public interface ISVSConfigViewModelCache
    {
        ModuleExplorerRootViewModel GetRootViewModel();   
        /// <summary>
        /// Async because the module lookup by file name may not be synchronous, unlike the other
        /// lookups.
        /// </summary>
        Task<ModuleExplorerModuleViewModel> GetModuleByFilenameAsync(string pszMkDocument);
        ModuleExplorerEnvironmentViewModel GetEnvironmentByName(string environmentName);
        void RefreshCache();

        event ModuleChangeEventHandler ModuleAdded;
        event ModuleChangeEventHandler ModuleRemoved;

    }
}
