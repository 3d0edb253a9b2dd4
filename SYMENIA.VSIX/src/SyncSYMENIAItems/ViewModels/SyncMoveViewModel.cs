/*
 * Wraps a move command for display by copying two item paths from the command into abstract
 * notifying properties. The abstract properties are meant to be filled in by a proxy allocator.
 * The parameterless constructor passes a null command to the base and populates nothing.
 */
using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
using SYMENIA.WPFLibrary.Support;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;
using System;

namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
    public abstract class SyncMoveViewModel : SyncItemCommandBase<MoveCommand>
    {
        [NotificationProperty]
        public abstract string SourcePath { get; set; }
        [NotificationProperty]
        public abstract string TargetPath { get; set; }

        private IServiceProvider _container;

        public SyncMoveViewModel() : base(null) { }
        public SyncMoveViewModel(IServiceProvider container, MoveCommand moveCommand) : base(moveCommand)
        {
            _container = container;
            // This runs only after the base constructor has received the command, so Command is
            // available. Neither item is null-checked here.
            PopulateProperties();
        }

        private void PopulateProperties()
        {
            SourcePath = Command.DestinationItem.Value.Path.ToPathString();
            TargetPath = Command.SourceItem.Value.Path.ToPathString();
        }
    }
}
