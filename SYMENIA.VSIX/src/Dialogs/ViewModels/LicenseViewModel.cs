using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.Dialogs.ViewModels
{
    /// <summary>
    /// The licence dialog: the message of the licence check (if any) and the key and company the user enters.
    /// </summary>
    public abstract class LicenseViewModel : AutoBindingObject
    {
        [NotificationProperty]
        public abstract string Message { get; set; }

        [NotificationProperty]
        public abstract string LicenseType { get; set; }

        [NotificationProperty]
        public abstract string ExpireDate { get; set; }

        [NotificationProperty]
        public abstract string LicenseKey { get; set; }

        [NotificationProperty]
        public abstract string CompanyName { get; set; }
    }
}
