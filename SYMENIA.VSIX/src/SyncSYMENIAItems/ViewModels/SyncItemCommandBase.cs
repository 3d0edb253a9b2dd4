/*
 * Base classes for rows of the sync list. SyncItemCommandBase keeps a discovered tree command in
 * its typed form and hands it to execution as IItemCommand, while the two small view models copy
 * the language and version number, or the old and new template ids, of version and template
 * commands. Properties marked NotificationProperty are abstract, so these classes are created
 * through AutoPropertyProxy.Allocate.
 */
using Sitecore.DevEx.Serialization.Client.Execution.Commands;
using Sitecore.DevEx.Serialization.Client.Execution.Commands.ItemCommands;
using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
    /// <summary>
    /// A row of the sync list for one discovered tree command; it is executed when selected.
    /// </summary>
    public abstract class SyncItemCommandBase<TCommand> : AutoBindingObject, IExecutableItemCommand
        where TCommand : class, IItemCommand
    {
        protected SyncItemCommandBase(TCommand command)
        {
            Command = command;
        }

        public TCommand Command { get; }

        public IItemCommand ItemCommand => Command;

        [NotificationProperty]
        public abstract bool Completed { get; set; }

        /// <summary>
        /// Only true runs the command; false and null both leave it out of ExecuteSelectedAsync.
        /// </summary>
        [NotificationProperty]
        public abstract bool? IsSelected { get; set; }

        /// <summary>
        /// Set by FetchChangesAsync to the section whose builder operation executes this command.
        /// </summary>
        public SyncSectionViewModel CommandSection { get; set; }
    }

    public abstract class AddVersionCommandViewModel : AutoBindingObject, IItemCommandViewModel
    {
        [NotificationProperty]
        public abstract string Language { get; set; }

        [NotificationProperty]
        public abstract int VersionNumber { get; set; }

        public AddVersionCommandViewModel(AddVersionCommand addVersionCommand)
        {
            Language = addVersionCommand.Language;
            VersionNumber = addVersionCommand.VersionNumber;
        }
    }

    public abstract class ChangeTemplateCommandViewModel : AutoBindingObject, IItemCommandViewModel
    {
        [NotificationProperty]
        public abstract System.Guid OldTemplateId { get; set; }

        [NotificationProperty]
        public abstract System.Guid NewTemplateId { get; set; }

        public ChangeTemplateCommandViewModel(ChangeTemplateCommand changeTemplateCommand)
        {
            OldTemplateId = changeTemplateCommand.OldTemplateId;
            NewTemplateId = changeTemplateCommand.NewTemplateId;
        }
    }
}
