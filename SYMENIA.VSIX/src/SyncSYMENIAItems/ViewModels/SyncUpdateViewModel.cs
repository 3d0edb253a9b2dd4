/*
 * Wraps an update command for display. It shows the source and destination item locations and an
 * expandable list of per-item change view models. Construction chains from the container
 * constructor to the command constructor and then to the base. The chain creates the change
 * collection before PopulateProperties fills it. For each node, GetPathValue prefers a
 * solution-relative physical path when the node carries filesystem metadata, and otherwise uses
 * the item's logical path.
 */
using Microsoft.Extensions.DependencyInjection;
using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
using SYMENIA.WPFLibrary.Support;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;
using Sitecore.DevEx.Serialization.Client.Execution.Commands.ItemCommands;
using System;
using System.Collections.ObjectModel;

namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
    public abstract class SyncUpdateViewModel : SyncItemCommandBase<UpdateCommand>
    {
        [NotificationProperty]
        public abstract string SourcePath { get; set; }

        [NotificationProperty]
        public abstract string DestinationPath { get; set; }

        [NotificationProperty]
        public abstract Guid ItemID { get; set; }

        [NotificationProperty]
        public abstract bool? IsExpanded { get; set; }

        [NotificationProperty]
        public abstract ObservableCollection<IItemCommandViewModel> UpdatedItemCommands { get; set; }

        private IServiceProvider _container;

        /// <summary>
        /// Chaining to the command constructor with null means the collection still exists even
        /// without a command.
        /// </summary>
        public SyncUpdateViewModel() : this(null) { }

        public SyncUpdateViewModel(UpdateCommand updateCommand) : base(updateCommand)
        {
            UpdatedItemCommands = new ObservableCollection<IItemCommandViewModel>();
        }

        public SyncUpdateViewModel(IServiceProvider container, UpdateCommand updateCommand) : this(updateCommand)
        {
            _container = container;
            // The container has to be assigned before this call, because GetPathValue resolves
            // IVSIXService through it.
            PopulateProperties();
        }


        private void PopulateProperties()
        {
            SourcePath = GetPathValue(Command.SourceItem);
            DestinationPath = GetPathValue(Command.DestinationItem);
            // The ID comes from the source item alone and is not null-checked.
            ItemID = Command.SourceItem.Value.Id;
            // The row starts collapsed.
            IsExpanded = false;
            foreach (var cmd in Command.ItemCommands)
            {
                // Item commands of any type not matched below leave model null and are skipped. So
                // the collection can hold fewer entries than Command.ItemCommands.
                IItemCommandViewModel model = null;
                if (cmd is UpdateFieldCommand)
                {
                    // Allocate builds the proxy view model and passes the item command as its
                    // constructor argument.
                    model = AutoPropertyProxy.Allocate<UpdateFieldCommandViewModel>(new object[] { cmd });
                }
                else if (cmd is AddVersionCommand)
                {
                    model = AutoPropertyProxy.Allocate<AddVersionCommandViewModel>(new object[] { cmd });
                }
                else if (cmd is RemoveVersionCommand)
                {
                    model = AutoPropertyProxy.Allocate<RemoveVersionCommandViewModel>(new object[] { cmd });
                }
                else if (cmd is ResetFieldCommand)
                {
                    model = AutoPropertyProxy.Allocate<ResetFieldCommandViewModel>(new object[] { cmd });
                }
                else if (cmd is ChangeTemplateCommand)
                {
                    model = AutoPropertyProxy.Allocate<ChangeTemplateCommandViewModel>(new object[] { cmd });
                }

                // This guard is what drops unmatched command types.
                if (model != null)
                {
                    UpdatedItemCommands.Add(model);
                }
            }
        }

        private string GetPathValue(Sitecore.DevEx.Serialization.Client.Query.IItemTreeNode treeNode)
        {
            // For example, a node read from disk shows its file location relative to the solution,
            // while any other node shows its item path string.
            if (treeNode.Value is IFilesystemItemMetadata)
            {
                var fileSystemData = treeNode.Value as IFilesystemItemMetadata;
                // A null PhysicalPath is passed through to GetSolutionRelativePath unchanged.
                return _container.GetService<SYMENIA.VSIX.Contracts.IVSIXService>().GetSolutionRelativePath(fileSystemData?.PhysicalPath);
            }

            // This fallback requires Value and its Path to be non-null.
            return treeNode.Value.Path.ToPathString();
        }
    }
}
