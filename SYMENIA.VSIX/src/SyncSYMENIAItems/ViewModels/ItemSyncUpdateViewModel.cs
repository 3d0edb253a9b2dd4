/*
 * Shows one UpdateCommand: the source and destination paths, the source item's id and a child view
 * model for each item command of a recognised kind. Each constructor calls the next one down: the
 * parameterless one passes a null command, the one that takes a command creates the empty child
 * collection, and the one that also takes a container stores it and then populates. A filesystem
 * item is shown by its solution-relative physical path, and any other item by its item path.
 */
namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
  using System;
  using System.Collections.ObjectModel;
  using Microsoft.Extensions.DependencyInjection;
  using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem;
  using Sitecore.DevEx.Serialization.Client.Execution.Commands;
  using Sitecore.DevEx.Serialization.Client.Execution.Commands.ItemCommands;
  using Sitecore.DevEx.Serialization.Client.Query;
  using SYMENIA.VSIX.Contracts;
  using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
  using SYMENIA.WPFLibrary;
  using SYMENIA.WPFLibrary.Support;

  public abstract class ItemSyncUpdateViewModel : SyncItemCommandBase<UpdateCommand>
  {
    private IServiceProvider _container;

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

    /// <summary>
    /// A null command is passed to the base, and no properties are populated.
    /// </summary>
    public ItemSyncUpdateViewModel() // Required for Auto property proxy override
      : this(null)
    {
    }

    public ItemSyncUpdateViewModel(UpdateCommand updateCommand)
      : base(updateCommand)
    {
      // The collection is created here so that it exists before PopulateProperties adds to it.
      this.UpdatedItemCommands = new ObservableCollection<IItemCommandViewModel>();
    }

    public ItemSyncUpdateViewModel(IServiceProvider container, UpdateCommand updateCommand)
      : this(updateCommand)
    {
      // The container is stored before PopulateProperties runs, because GetPathValue needs it for
      // filesystem items.
      this._container = container;
      this.PopulateProperties();
    }

    private void PopulateProperties()
    {
      this.SourcePath = this.GetPathValue(this.Command.SourceItem);
      this.DestinationPath = this.GetPathValue(this.Command.DestinationItem);
      // The id comes from the source item, so SourceItem and its Value must not be null.
      this.ItemID = this.Command.SourceItem.Value.Id;
      this.IsExpanded = false;

      foreach (var itemCommand in this.Command.ItemCommands)
      {
        IItemCommandViewModel commandToAdd = null;

        // Only five command types are mapped, each to a matching view model through
        // AutoPropertyProxy.Allocate; any other type leaves commandToAdd null.
        switch (itemCommand)
        {
          case UpdateFieldCommand updateFieldCommand:
            commandToAdd = AutoPropertyProxy.Allocate<UpdateFieldCommandViewModel>(updateFieldCommand);
            break;
          case AddVersionCommand addVersionCommand:
            commandToAdd = AutoPropertyProxy.Allocate<AddVersionCommandViewModel>(addVersionCommand);
            break;
          case RemoveVersionCommand removeVersionCommand:
            commandToAdd = AutoPropertyProxy.Allocate<RemoveVersionCommandViewModel>(removeVersionCommand);
            break;
          case ResetFieldCommand resetFieldCommand:
            commandToAdd = AutoPropertyProxy.Allocate<ResetFieldCommandViewModel>(resetFieldCommand);
            break;
          case ChangeTemplateCommand changeTemplateCommand:
            commandToAdd = AutoPropertyProxy.Allocate<ChangeTemplateCommandViewModel>(changeTemplateCommand);
            break;
        }

        // Item commands of unrecognised kinds are left out of UpdatedItemCommands.
        if (commandToAdd != null)
        {
          this.UpdatedItemCommands.Add(commandToAdd);
        }
      }
    }

    private string GetPathValue(IItemTreeNode treeNode)
    {
      // Filesystem items are shown by their solution-relative physical path, and all other items
      // fall through to their item path string.
      if (treeNode.Value is IFilesystemItemMetadata)
      {
        var itemMetadata = treeNode.Value as IFilesystemItemMetadata;
        return this._container.GetService<IVSIXService>().GetSolutionRelativePath(itemMetadata?.PhysicalPath);
      }

      return treeNode.Value.Path.ToPathString();
    }
  }
}
