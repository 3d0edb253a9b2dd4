using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace SYMENIA.VSIX.SitecoreModuleExplorer
{
    /// <summary>
    /// Interaction logic for SitecoreModuleExplorerWindowControl.
    /// </summary>
    public partial class SitecoreModuleExplorerWindowControl : UserControl
    {


        /// <summary>
        /// Initializes a new instance of the <see cref="SitecoreModuleExplorerWindowControl"/> class.
        /// </summary>
        public SitecoreModuleExplorerWindowControl()
        {
            // This loads the XAML, whose only content is the ConfigurationHierarchy tree view.
            this.InitializeComponent();
        }

        #region Commands

        /// <summary>
        /// Handles click on the button by displaying a message box.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event args.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions", Justification = "Sample code")]
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Default event handler naming pattern")]
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // The text is formatted with the current UI culture and shows the control's ToString
            // result.
            MessageBox.Show(
                string.Format(System.Globalization.CultureInfo.CurrentUICulture, "Invoked '{0}'", this.ToString()),
                "SitecoreModuleExplorerWindow");
        }

        #endregion


    }
}
