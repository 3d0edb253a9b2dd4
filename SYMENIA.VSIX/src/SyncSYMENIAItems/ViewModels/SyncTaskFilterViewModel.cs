/*
 * Declares abstract, notification-marked properties for a sync task filter: whether to include a
 * module, and that module's name.
 */
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
    public abstract class SyncTaskFilterViewModel : AutoBindingObject
    {
        [NotificationProperty]
        public abstract bool IncludeModule { get; set; }

        [NotificationProperty]
        public abstract string ModuleName { get; set; }
    }
}
