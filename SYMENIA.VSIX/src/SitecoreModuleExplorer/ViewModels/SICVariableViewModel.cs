/*
 * Dialog view model holding one variable name and value. Its Accept command only raises
 * CloseWindow with DialogResult true. Nothing here validates or stores the values; the listener
 * that closes the window reads them from the bound properties.
 */
using SYMENIA.VSIX.Behaviors;
using SYMENIA.VSIX.Behaviors.Contracts;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.PermissiveParser.Models;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    public abstract class SICVariableViewModel : AutoBindingObject, ICloseWindowEventSource, INewElementClient
    {
        [NotificationProperty]
        public abstract string VariableName { get; set; }

        [NotificationProperty]
        public abstract string VariableValue { get; set; }

        #region ICloseWindow interface
        public event CloseWindowEventSourceEventHandler CloseWindow;
        internal void RaiseCloseWindow()
        {
            // With no subscriber attached, Accept has no visible effect.
            CloseWindow?.Invoke(this, new CloseWindowEventSourceEventArgs()
            {
                DialogResult = true
            });
        }
        #endregion ICloseWindow Interface

        public RelayCommand Accept
        {
            get
            {
                return new RelayCommand(DoAccept);
            }
        }

        private void DoAccept()
        {
            RaiseCloseWindow();
        }
    }
}
