using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using SYMENIA.VSIX.Dialogs.ViewModels;

namespace SYMENIA.VSIX.Dialogs.Windows
{
    /// <summary>
    /// Shows the licence agreement (RTF) of its view model; OK closes with a true dialog result.
    /// </summary>
    public partial class LicenseAgreement : Window
    {
        public LicenseAgreement()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                var text = (e.NewValue as LicenseAgreementViewModel)?.LicenseAgreement ?? string.Empty;
                var range = new TextRange(AgreementText.Document.ContentStart, AgreementText.Document.ContentEnd);
                range.Load(new MemoryStream(Encoding.UTF8.GetBytes(text)), DataFormats.Rtf);
            };
        }

        private void Ok_Click(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
