/*
 * Presents a remove-version command's language and version number as change-notifying properties
 * for binding. The parameterless constructor leaves both properties at their defaults. The command
 * constructor copies them once, so later changes to the command do not reach the view model.
 */
using Microsoft;
using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
using SYMENIA.WPFLibrary.Support;
using Sitecore.DevEx.Serialization.Client.Execution.Commands.ItemCommands;

namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
    public abstract class RemoveVersionCommandViewModel : AutoBindingObject, IItemCommandViewModel
    {
        [NotificationProperty]
        public abstract string Language { get; set; }

        [NotificationProperty]
        public abstract int VersionNumber { get; set; }

        public RemoveVersionCommandViewModel()
        {
        }

        public RemoveVersionCommandViewModel(RemoveVersionCommand removeVersionCommand)
        {
            // Rejects a null command here, because PopulateProperties would otherwise dereference
            // it.
            Assumes.NotNull(removeVersionCommand);

            PopulateProperties(removeVersionCommand);
        }

        private void PopulateProperties(RemoveVersionCommand removeVersionCommand)
        {
            Language = removeVersionCommand.Language;
            VersionNumber = removeVersionCommand.VersionNumber;
        }
    }
}
