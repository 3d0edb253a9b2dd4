/*
 * Wraps a rename command for display. At construction it copies four values into abstract
 * notifying properties: the item's logical path, its ID, the old name and the new name. A proxy
 * allocator supplies the property bodies. The parameterless constructor passes a null command and
 * skips population.
 */
using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
using SYMENIA.WPFLibrary.Support;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;
using System;

namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
    public abstract class SyncRenameViewModel : SyncItemCommandBase<RenameCommand>
    {
        [NotificationProperty]
        public abstract string SourcePath { get; set; }
        [NotificationProperty]
        public abstract Guid SourcePathId { get; set; }
        [NotificationProperty]
        public abstract string OldName { get; set; }
        [NotificationProperty]
        public abstract string NewName { get; set; }

        private IServiceProvider _container;

        public SyncRenameViewModel() : base(null) { }
        public SyncRenameViewModel(IServiceProvider container, RenameCommand renameCommand) : base(renameCommand)
        {
            _container = container;
            PopulateProperties();
        }

        private void PopulateProperties()
        {
            // The path and ID tolerate a missing source item, giving null and Guid.Empty. The two
            // names are copied straight from the command.
            SourcePath = Command.SourceItem?.Value?.Path?.ToPathString();
            SourcePathId = Command.SourceItem?.Value?.Id ?? Guid.Empty;
            OldName = Command.OldName;
            NewName = Command.NewName;
        }
    }
}
