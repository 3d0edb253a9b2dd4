/*
 * Wraps a recycle command for display by exposing the recycled item's path and ID as notifying
 * properties. The properties are read once, at construction, when a container and command are
 * supplied. The parameterless constructor passes a null command and leaves the properties unset.
 */
using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
using SYMENIA.WPFLibrary.Support;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;
using System;


namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
    public abstract class SyncRecycleViewModel : SyncItemCommandBase<RecycleCommand>
    {
        [NotificationProperty]
        public abstract string ItemPath { get; set; }
        [NotificationProperty]
        public abstract Guid ItemId { get; set; }

        private IServiceProvider _container;

        public SyncRecycleViewModel():base(null) { }
        public SyncRecycleViewModel(IServiceProvider container, RecycleCommand recycleCommand) : base(recycleCommand)
        {
            _container = container;
            PopulateProperties();
        }

        private void PopulateProperties()
        {
            // The null-conditional chain handles a missing source item, metadata or path, so
            // ItemPath ends up null instead of throwing.
            ItemPath = Command.SourceItem?.Value?.Path?.ToPathString();
            // With no source item, the ID falls back to Guid.Empty rather than being left unset.
            ItemId = Command.SourceItem?.Value?.Id ?? Guid.Empty;
        }
    }
}
