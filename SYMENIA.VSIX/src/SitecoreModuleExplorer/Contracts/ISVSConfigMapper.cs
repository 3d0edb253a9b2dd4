namespace SYMENIA.VSIX.SitecoreModuleExplorer.Contracts
{
    /// <summary>
    /// Interface for SYMENIA UI mappers.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface ISVSConfigMapper<T>
    {
        /// <summary>
        /// Holds a configuration object for a UI model; RevertModel restores the model from
        /// OriginalObject.
        /// </summary>
        T OriginalObject { get; }
        void MapSICConfigObject(T mappableObject);
        void RevertModel();
        void UnMapSICConfigObject();
        bool IsObjectFor(T mappableObject);
        void CloseFrame();
    }
}
