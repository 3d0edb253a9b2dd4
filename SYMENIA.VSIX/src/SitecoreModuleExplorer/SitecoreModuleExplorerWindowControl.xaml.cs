using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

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
            // This loads the XAML: the toolbar (Refresh, Watch), the licence, solution and error notices and the
            // ConfigurationHierarchy tree view.
            this.InitializeComponent();
        }

        #region Commands

        /// <summary>
        /// Selects the node under the mouse (the model's SelectedItem) before the context menu opens.
        /// </summary>
        private void ConfigurationHierarchy_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            (DataContext as SitecoreModuleExplorerViewModel)?.PreProcessRightMouseClick(sender, e);
        }

        /// <summary>
        /// A double click opens the selected node's editor.
        /// </summary>
        private void ConfigurationHierarchy_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (ConfigurationHierarchy.SelectedItem as ModuleExplorerBaseViewModel)?.OpenEditor.Execute(null);
        }

        /// <summary>
        /// Shows the tree's context menu (the model's command set, group 0x101); its handlers show or hide
        /// their items for the selected node.
        /// </summary>
        private void ConfigurationHierarchy_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!(DataContext is SitecoreModuleExplorerViewModel model) || model.OleMenuCommandService == null || model.SelectedItem == null)
            {
                return;
            }
            var point = PointToScreen(e.GetPosition(this));
            model.OleMenuCommandService.ShowContextMenu(new CommandID(model.MenuGroupGuid, model.MenuGroupId), (int)point.X, (int)point.Y);
            e.Handled = true;
        }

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
