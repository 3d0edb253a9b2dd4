/*
 * Presents a reset-field command's field, language and optional version as change-notifying
 * properties. The command constructor fills them once from the command. The parameterless
 * constructor leaves them unset.
 */
using Microsoft;
using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
using SYMENIA.WPFLibrary.Support;
using Sitecore.DevEx.Serialization.Client.Execution.Commands.ItemCommands;

namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
    public abstract class ResetFieldCommandViewModel : AutoBindingObject, IItemCommandViewModel
    {
        [NotificationProperty]
        public abstract string FieldName { get; set; }

        [NotificationProperty]
        public abstract string Language { get; set; }

        [NotificationProperty]
        public abstract int? Version { get; set; }

        public ResetFieldCommandViewModel()
        {
        }

        public ResetFieldCommandViewModel(ResetFieldCommand resetFieldCommand)
        {
            // Checks for null before PopulateProperties reads nested members of the command.
            Assumes.NotNull(resetFieldCommand);

            PopulateProperties(resetFieldCommand);
        }

        private void PopulateProperties(ResetFieldCommand resetFieldCommand)
        {
            // When the field has no usable name hint, the field id is shown in braced "B" form so
            // the row still identifies the field. For example, a hint of "   " counts as blank, so
            // the label becomes the id wrapped in braces.
            FieldName = string.IsNullOrWhiteSpace(resetFieldCommand.ExistingFieldValue.NameHint)
                        ? resetFieldCommand.ExistingFieldValue.FieldId.ToString("B")
                        : resetFieldCommand.ExistingFieldValue.NameHint;
            Language = resetFieldCommand.Language;
            // The version stays null when the command does not target a specific version.
            Version = resetFieldCommand.Version;
        }
    }
}
