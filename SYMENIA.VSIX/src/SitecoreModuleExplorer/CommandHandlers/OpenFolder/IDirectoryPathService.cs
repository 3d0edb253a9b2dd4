namespace SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers.OpenFolder
{
    /// <summary>
    /// Describes a service for obtaining paths to the directories on the drive.
    /// </summary>
    public interface IDirectoryPathService
    {
        /// <summary>
        /// Combines two path strings.
        /// More details https://docs.microsoft.com/en-us/dotnet/api/system.io.path.combine
        /// </summary>
        string Combine(string path1, string path2);

        /// <summary>
        /// Returns the directory information for the specified path.
        /// More details https://docs.microsoft.com/en-us/dotnet/api/system.io.path.getdirectoryname
        /// </summary>
        string GetDirectoryName(string path);

        /// <summary>
        /// Gets a value that indicates whether a specified path refers to an existing directory on the file system.
        /// </summary>
        bool IsDirectoryExists(string path);
    }
}
