/*
 * Holds the name and version of a new plugin entered in a dialog. Accept raises CloseWindow with a
 * DialogResult of true and leaves both values on the object for the event's handler.
 */
using SYMENIA.VSIX.Behaviors.Contracts;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.WPFLibrary.Support;
using Action = System.Action;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    public abstract class NewPluginViewModel : AutoBindingObject, ICloseWindowEventSource, INewElementClient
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
        public abstract string NewPluginName { get; set; }

        [NotificationProperty]
        public abstract string NewPluginVersion { get; set; }

        #endregion Overridables

        #region Commands

        public RelayCommand Accept => new RelayCommand(DoAccept);

        /// <summary>
        /// The window closes whatever the values are, even when the name or version is empty.
        /// </summary>
        private void DoAccept()
        {
            RaiseCloseWindow();
        }

        #endregion Commands
    }
}
