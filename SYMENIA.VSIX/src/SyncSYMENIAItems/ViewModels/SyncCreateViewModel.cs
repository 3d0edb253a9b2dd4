/*
 * Presents a create command's source item path and id for binding, on top of the command stored by
 * the generic base. The container is kept alongside the command, and both properties are copied
 * once at construction.
 */
using Microsoft.Extensions.DependencyInjection;
using SYMENIA.WPFLibrary.Support;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;
using System;
using Microsoft;

namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
    public abstract class SyncCreateViewModel : SyncItemCommandBase<CreateCommand>
    {
        private IServiceProvider _container;

        [NotificationProperty]
        public abstract String ItemPath { get; set; }

        [NotificationProperty]
        public abstract Guid ItemId { get; set; }

        /// <summary>
        /// Passes a null command to the base and skips PopulateProperties, so the properties keep
        /// their defaults.
        /// </summary>
        public SyncCreateViewModel() : base(null)
        {
        }

        public SyncCreateViewModel(IServiceProvider container, CreateCommand createCommand) : base(createCommand)
        {
            _container = container;
            PopulateProperties();
        }

        private void PopulateProperties()
        {
            // Every step is null-conditional, so a missing source item, value or path leaves
            // ItemPath null.
            ItemPath = Command.SourceItem?.Value?.Path?.ToPathString();
            // Without a source value, the id falls back to Guid.Empty.
            ItemId = Command.SourceItem?.Value?.Id ?? Guid.Empty;
        }
    }
}
