/*
 * Groups role operations under one physical path, with a three-state selection. The constructor
 * starts an empty Operations list, and a change to the section's selection is pushed down to the
 * operations.
 */
namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
  using System.Collections.Generic;
  using System.Linq;
  using Microsoft.Extensions.DependencyInjection;
  using Sitecore.DevEx.Serialization.Models.Roles;
  using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
  using SYMENIA.WPFLibrary;
  using SYMENIA.WPFLibrary.Support;

  public abstract class RoleSyncSectionViewModel : AutoBindingObject, ISyncListViewModel
  {
    [NotificationProperty]
    public abstract string PhysicalPath { get; set; }

    [NotificationProperty]
    public abstract bool? IsSelected { get; set; }

    public List<ISyncRoleOperationViewModel> Operations { get; private set; }

    [NotificationProperty]
    public abstract string ModuleNamespace { get; set; }

    public RoleSyncSectionViewModel()
    {
      this.Operations = new List<ISyncRoleOperationViewModel>();
    }

    public RelayCommand IsSelectedChanged => new RelayCommand(this.DoIsSelectedChanged);

    private void DoIsSelectedChanged()
    {
      // Completed operations keep their selection, and a null section state is also copied to the
      // others.
      var incompleteCommands = this.Operations.Where(c => !c.Completed);
      foreach (var command in incompleteCommands)
      {
        command.IsSelected = this.IsSelected;
      }
    }
  }
}
