using System.Windows;

namespace SYMENIA.VSIX.Dialogs.Windows
{
    /// <summary>
    /// The licence dialog of LicenseViewModel; OK closes with a true dialog result.
    /// </summary>
    public partial class LicenseWindow : Window
    {
        public LicenseWindow()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
