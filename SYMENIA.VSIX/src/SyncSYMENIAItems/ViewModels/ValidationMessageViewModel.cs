/*
 * Declares abstract, notification-marked properties for one validation message: its
 * Microsoft.Extensions.Logging severity level and its text.
 */
using Microsoft.Extensions.Logging;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
    public abstract class ValidationMessageViewModel : AutoBindingObject
    {
        [NotificationProperty]
        public abstract LogLevel LogLevel { get; set; }

        [NotificationProperty]
        public abstract string Message { get; set; }
    }
}
