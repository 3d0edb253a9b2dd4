/*
 * Holds the namespace of a new module reference entered in a dialog. Accept raises CloseWindow
 * with a DialogResult of true, leaving NewReferenceNamespace set for whoever handles the event.
 */
using SYMENIA.VSIX.Behaviors.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.WPFLibrary.Support;
using Action = System.Action;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    public abstract class NewReferenceViewModel : AutoBindingObject, ICloseWindowEventSource, INewElementClient
    {
        #region Event Handlers

        public event CloseWindowEventSourceEventHandler CloseWindow;

        internal void RaiseCloseWindow()
        {
            // The null-conditional call means accepting with no CloseWindow subscriber does
            // nothing.
            CloseWindow?.Invoke(this, new CloseWindowEventSourceEventArgs() { DialogResult = true });
        }

        #endregion Event Handlers

        #region Overridables

        [NotificationProperty]
        public abstract string NewReferenceNamespace { get; set; }

        #endregion Overridables

        #region Commands

        public RelayCommand Accept => new RelayCommand(DoAccept);

        private void DoAccept()
        {
            RaiseCloseWindow();
        }

        #endregion Commands
    }
}
