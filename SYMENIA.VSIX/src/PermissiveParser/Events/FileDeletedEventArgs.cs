/*
 * Delegate and event arguments for reporting a deleted file. The path is fixed at construction and
 * is read-only afterward.
 */
namespace SYMENIA.VSIX.PermissiveParser.Events
{
    public delegate void FileDeletedEventHandler(object sender, FileDeletedEventArgs args);

    public class FileDeletedEventArgs : System.EventArgs
    {
        public FileDeletedEventArgs(string deletedFilePath)
        {
            DeletedFilePath = deletedFilePath;
        }

        public string DeletedFilePath { get; }
    }
}
