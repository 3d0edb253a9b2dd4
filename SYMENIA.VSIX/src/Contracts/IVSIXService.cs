using System.Windows;
using Microsoft.VisualStudio;
using EnvDTE80;

namespace SYMENIA.VSIX.Contracts
{
    public interface IVSIXService
    {
        /// <summary>
        /// Gets the current DTE2 COM object.
        /// </summary>
        DTE2 GetDTE2();

        /// <summary>
        /// Gets the fully qualified type name of a COM object.
        /// </summary>
        string GetTypeName(object comObject);

        /// <summary>
        /// Gets the solution relative path to a file or folder. 
        /// </summary>
        string GetSolutionRelativePath(string fullPath);

        /// <summary>
        /// Opens the file in Visual Studio.
        /// </summary>
        void OpenFile(string filePath);

        /// <summary>
        /// Opens the folder in Windows File Explorer.
        /// </summary>
        void OpenFolderInExplorer(string folderPath);

        /// <summary>
        /// Returns an int result; the flag selects a modeless display.
        /// </summary>
        int ShowDialog(Window window, bool showModless = false);

        /// <summary>
        /// Reports the exception together with a message for the user.
        /// </summary>
        void HandleError(System.Exception ex, string message);

        /// <summary>
        /// The parameters fill in placeholders in the message.
        /// </summary>
        VSConstants.MessageBoxResult YesNoQuestionMessageBox(string message, params string[] parameters);

        /// <summary>
        /// Shows an OK-only box; the parameters fill in the message.
        /// </summary>
        void OkMessageBox(string message, params string[] parameters);

        /// <summary>
        /// Gets a setting from the settings db stored in the .vs folder in the users profile.
        /// </summary>
        string GetStringSetting(string subCategory, string settingName, string defaultValue);

        /// <summary>
        /// Updates a setting in the user setting db stored in the .vs folder in the users profile.
        /// </summary>
        void SaveSetting(string subCategory, string settingName, string settingValue);

        /// <summary>
        /// Gets the solution explorer selected  (projec or folder) path.
        /// </summary>
        string GetSelectedUiHierarchyItemPath();
    }
}
