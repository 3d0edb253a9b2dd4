/*
 * Represents one item subtree in a sync list, built from a command builder result. The constructor
 * that takes a service provider copies the name, the database, the item path and the
 * solution-relative physical path from a FilesystemTreeSpec. It also starts an empty Commands list
 * and leaves the section unselected. Changing the section's selection copies it onto each command
 * that has not completed.
 */
namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Microsoft.Extensions.DependencyInjection;
  using Microsoft.VisualStudio.PlatformUI;
  using Microsoft.VisualStudio.Threading;
  using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Configuration;
  using Sitecore.DevEx.Serialization.Client.Execution;
  using Sitecore.DevEx.Serialization.Client.Execution.Commands;
  using Sitecore.DevEx.Serialization.Client.Execution.Commands.ItemCommands;
  using SYMENIA.VSIX.Contracts;
  using SYMENIA.VSIX.Extensions;
  using SYMENIA.VSIX.Models;
  using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
  using SYMENIA.WPFLibrary;
  using SYMENIA.WPFLibrary.Support;

  public abstract class ItemSyncSectionViewModel : AutoBindingObject, ISyncListItemViewModel, ISyncListViewModel
  {
    /// <summary>
    /// The container is read only when the physical path is resolved through IVSIXService.
    /// </summary>
    private IServiceProvider _container;

    [NotificationProperty]
    public abstract string Database { get; set; }

    [NotificationProperty]
    public abstract string Name { get; set; }

    [NotificationProperty]
    public abstract string Path { get; set; }

    [NotificationProperty]
    public abstract string PhysicalPath { get; set; }

    [NotificationProperty]
    public abstract bool? IsSelected { get; set; }

    public ExecutableCommandBuilderResult ExecutableCommandBuilder { get; set; }

    public List<IExecutableItemCommand> Commands { get; private set; }

    [NotificationProperty]
    public abstract string ModuleNamespace { get; set; }

    /// <summary>
    /// This constructor leaves Commands, the container and ExecutableCommandBuilder null.
    /// </summary>
    public ItemSyncSectionViewModel()
    {
       // Required for Auto property proxy override
    }

    public ItemSyncSectionViewModel(IServiceProvider container, ExecutableCommandBuilderResult builderResult)
    {
      this.ExecutableCommandBuilder = builderResult;
      this._container = container;
      this.Commands = new List<IExecutableItemCommand>();
      // The builder result and the container have to be assigned before this call, since it reads
      // both.
      this.PopulateProperties();
    }

    private void PopulateProperties()
    {
      // For any other kind of subtree, Name, Database and both paths stay unset and only
      // IsSelected is assigned.
      if (this.ExecutableCommandBuilder.CommandBuilderResult.Subtree is FilesystemTreeSpec)
      {
        var filesystemTreeSpec = this.ExecutableCommandBuilder.CommandBuilderResult.Subtree as FilesystemTreeSpec;
        this.Name = filesystemTreeSpec.Name;
        this.Database = filesystemTreeSpec.Database;
        this.Path = filesystemTreeSpec.Path.ToPathString();
        // GetService<T> returns null when IVSIXService is not registered, so the call on it would
        // then fail.
        this.PhysicalPath = this._container.GetService<IVSIXService>().GetSolutionRelativePath(filesystemTreeSpec.PhysicalPath);
      }

      this.IsSelected = false;
    }

    public RelayCommand IsSelectedChanged => new RelayCommand(this.DoIsSelectedChanged);

    private void DoIsSelectedChanged()
    {
      // Completed commands are left out, so they keep whatever selection they had.
      var incompleteCommands = this.Commands.Where(c => !c.Completed);
      foreach (var command in incompleteCommands)
      {
        // A null, indeterminate section state is copied as well.
        command.IsSelected = this.IsSelected;
      }
    }

    public ItemSyncSectionViewModel CommandSection { get; set; }

    /// <summary>
    /// This explicit interface property has its own storage, separate from the public
    /// CommandSection above, so setting one does not change the other.
    /// </summary>
    SyncSectionViewModel ISyncListItemViewModel.CommandSection { get; set; }
  }
}
