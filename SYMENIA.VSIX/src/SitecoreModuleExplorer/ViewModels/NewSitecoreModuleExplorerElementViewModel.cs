/*
 * Dialog view model that hosts one new-element view model. It forwards that element's CloseWindow
 * event as its own and exposes the element's Accept command. In design mode, Create fills it with
 * a sample plugin view model so the designer has data to show.
 */
using System.ComponentModel;
using System.Windows;
using SYMENIA.VSIX.Behaviors.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels
{
    public abstract class NewSitecoreModuleExplorerElementViewModel : AutoBindingObject, ICloseWindowEventSource
    {
        /// <summary>
        /// Static, so every instance of this class shares the previously hosted element. It is used
        /// to unsubscribe from the element that was replaced.
        /// </summary>
        private static INewElementClient _oldElementViewModel = null;

        [NotificationProperty]
        public abstract INewElementClient ElementViewModel { get; set; }

        public NewSitecoreModuleExplorerElementViewModel()
        {
            this.PropertyChanged += Property_Changed;
        }

        private void Property_Changed(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ElementViewModel))
            {
                if (ElementViewModel != null)
                {
                    ElementViewModel.CloseWindow += ElementViewModel_CloseWindow;
                }

                if (_oldElementViewModel != null)
                {
                    _oldElementViewModel.CloseWindow -= ElementViewModel_CloseWindow;
                }

                // Remembered so that the next change of ElementViewModel can detach this handler
                // from it.
                _oldElementViewModel = ElementViewModel;
            }
        }

        private void ElementViewModel_CloseWindow(object sender, CloseWindowEventSourceEventArgs args)
        {
            RaiseCloseWindow();
        }

        public event CloseWindowEventSourceEventHandler CloseWindow;
        internal void RaiseCloseWindow()
        {
            var handler = CloseWindow;

            handler?.Invoke(this, new CloseWindowEventSourceEventArgs() { DialogResult = true });
        }

        /// <summary>
        /// Read from the current element on each access, so ElementViewModel must be set before the
        /// command is read.
        /// </summary>
        public RelayCommand Accept => ElementViewModel.Accept;

        public static NewSitecoreModuleExplorerElementViewModel Create()
        {
            var obj = AutoPropertyProxy.Allocate<NewSitecoreModuleExplorerElementViewModel>();
            // The new DependencyObject serves only to ask whether the code is running inside the
            // designer.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                obj.ElementViewModel = AutoPropertyProxy.Allocate<NewPluginViewModel>(model =>
                {
                    model.NewPluginName = "Plugin Name";
                    model.NewPluginVersion = "Plugin version";
                });
            }

            return obj;
        }
    }
}
