/*
 * Holds the glob path typed into a new-glob-path dialog. Accept raises CloseWindow with a
 * DialogResult of true, and the entered text stays in NewGlobPath for the handler of that event to
 * read.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.Behaviors.Contracts;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.WPFLibrary.Support;
using Action = System.Action;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    public abstract class NewGlobPathViewModel : AutoBindingObject, ICloseWindowEventSource, INewElementClient
    {
        #region Event Handlers

        public event CloseWindowEventSourceEventHandler CloseWindow;

        internal void RaiseCloseWindow()
        {
            CloseWindow?.Invoke(this, new CloseWindowEventSourceEventArgs() { DialogResult = true });
        }

        #endregion Event Handlers

        #region Overridables

        [NotificationProperty]
        public abstract string NewGlobPath { get; set; }

        #endregion Overridables

        #region Commands

        public RelayCommand Accept => new RelayCommand(DoAccept);

        private void DoAccept()
        {
            // Accept does not check the value: any NewGlobPath, including an empty one, closes the
            // dialog as accepted.
            RaiseCloseWindow();
        }

        #endregion Commands
    }
}
