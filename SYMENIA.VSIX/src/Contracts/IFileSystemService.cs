namespace SYMENIA.VSIX.Contracts
{
    /// <summary>
    /// Reports through its return value instead of throwing, because ThrowOnError is false.
    /// </summary>
    public interface IFileSystemService
    {
        /// <summary>
        /// Moves the file/directory to the recycle bin, with:
        /// ~ ThrowOnError = false, CancelOnError = false, ShowUI = It's shown only if "show recycle prompt" config is set to true.
        /// </summary>
        /// <param name="path">The path to the file or directory.</param>
        bool MoveToRecycleBin(string path);
    }
}
