using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.Dialogs.ViewModels
{
    /// <summary>
    /// The licence agreement text (RTF) and whether the user accepts it.
    /// </summary>
    public abstract class LicenseAgreementViewModel : AutoBindingObject
    {
        [NotificationProperty]
        public abstract string LicenseAgreement { get; set; }

        [NotificationProperty]
        public abstract bool AcceptedLicenseAgreement { get; set; }
    }
}
