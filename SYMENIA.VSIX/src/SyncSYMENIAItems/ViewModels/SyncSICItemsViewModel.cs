/*
 * Shows the item, role and user changes between the module files and an environment, and runs the
 * ones the user selects. Start fills the environment list and fetches; each fetch first validates
 * the module files and lists what the validator logged, then builds one section per discovery
 * result, plus role and user sections grouped by module when the service is a SYMENIAService.
 * ExecuteSelectedAsync runs the selected rows not yet completed, section kind by kind, and marks
 * them completed. Every action goes through Run, which keeps it on the UI thread, sets IsBusy and
 * turns exceptions into the status.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Extensibility.Serialization.Tasks;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Validation;
using Sitecore.DevEx.Serialization.Client.Execution.Commands;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.Logging;
using SYMENIA.VSIX.Models;
using SYMENIA.VSIX.Models.Users;
using SYMENIA.VSIX.Services;
using SYMENIA.VSIX.SyncSYMENIAItems.Contracts;
using SYMENIA.VSIX.SyncSYMENIAItems.ViewModels.Users;
using SYMENIA.WPFLibrary.Support;
using SyncTaskOptions = SYMENIA.VSIX.Models.SyncTaskOptions;

namespace SYMENIA.VSIX.SyncSYMENIAItems.ViewModels
{
    /// <summary>
    /// The sync window: the item, role and user changes between the module files and an environment (a push or a
    /// pull, of all modules or of one), found after the module files validate, and the run of the selected ones.
    /// </summary>
    public abstract class SyncSICItemsViewModel : AutoBindingObject
    {
        private readonly IServiceProvider _container;

        [NotificationProperty]
        public abstract string Title { get; set; }

        [NotificationProperty]
        public abstract ObservableCollection<string> Environments { get; set; }

        [NotificationProperty]
        public abstract string EnvironmentName { get; set; }

        [NotificationProperty]
        public abstract bool IsBusy { get; set; }

        [NotificationProperty]
        public abstract string Status { get; set; }

        /// <summary>Item (SyncSectionViewModel), role and user sections, one per subtree or module.</summary>
        [NotificationProperty]
        public abstract ObservableCollection<object> Sections { get; set; }

        [NotificationProperty]
        public abstract ObservableCollection<ValidationMessageViewModel> ValidationMessages { get; set; }

        public string ModuleNamespace { get; }

        public bool Pull { get; }

        public SyncSICItemsViewModel(IServiceProvider container, string moduleNamespace, bool pull)
        {
            _container = container;
            ModuleNamespace = moduleNamespace;
            Pull = pull;
            // Example: a pull with no namespace gives the title Pull from the environment: all
            // modules.
            Title = (pull ? "Pull from " : "Push to ") + "the environment: " + (moduleNamespace ?? "all modules");
            Environments = new ObservableCollection<string>();
            Sections = new ObservableCollection<object>();
            ValidationMessages = new ObservableCollection<ValidationMessageViewModel>();
        }

        /// <summary>
        /// Each read builds a new command; both actions go through Run, so they share one busy flag
        /// and one error path.
        /// </summary>
        public RelayCommand FetchChanges => new RelayCommand(() => Run(FetchChangesAsync));

        public RelayCommand ExecuteSelected => new RelayCommand(() => Run(ExecuteSelectedAsync));

        /// <summary>
        /// Resolved from the container on each use.
        /// </summary>
        private ISVSService Service => _container.GetService<ISVSService>();

        /// <summary>Lists the environments of sitecore.json and fetches the changes for the first (or "default").</summary>
        internal void Start() => Run(async () =>
        {
            // Environment names are the keys of the root configuration's Environments, in their
            // enumeration order.
            var configuration = await Service.GetConfigurationAsync();
            foreach (var name in configuration.RootConfiguration.Environments.Keys)
            {
                Environments.Add(name);
            }
            // Prefers default, otherwise the first name; with no environments the name is null and
            // the fetch still runs with it.
            EnvironmentName = Environments.Contains("default") ? "default" : Environments.FirstOrDefault();
            await FetchChangesAsync();
        });

        /// <summary>
        /// Starts the action on the UI thread as a joinable task without awaiting it, so the caller
        /// returns at once.
        /// </summary>
        private void Run(Func<Task> action)
        {
            ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                // IsBusy is set and cleared on the main thread, where the view reads it.
                IsBusy = true;
                try
                {
                    await action();
                }
                catch (Exception ex)
                {
                    // Any exception, including one from a partly done execution, ends the action,
                    // shows its message as the status and goes to the error handler; IsBusy is
                    // cleared either way.
                    Status = ex.Message;
                    _container.GetRequiredService<IVSIXService>().HandleError(ex, "The sync failed.");
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Built afresh on each call, so executing uses the environment selected at that moment,
        /// which may differ from the one the changes were fetched for; a null namespace gives an
        /// empty Include list, the all-modules case of the title.
        /// </summary>
        private SyncTaskOptions CreateOptions() => new SyncTaskOptions
        {
            EnvironmentName = EnvironmentName,
            Include = ModuleNamespace == null ? new List<string>() : new List<string> { ModuleNamespace },
            Exclude = new List<string>(),
            Direction = Pull ? SyncDirection.Pull : SyncDirection.Push,
        };

        private async Task FetchChangesAsync()
        {
            Status = Resources.SyncWindow_FetchingChanges;
            // Earlier sections and messages are cleared first, so a fetch replaces the list rather
            // than adding to it.
            Sections.Clear();
            ValidationMessages.Clear();
            var options = CreateOptions();
            // Invalid module files stop the fetch here with no sections, while the validation
            // messages stay listed.
            if (!await ValidateAsync(options))
            {
                Status = "The module files are not valid.";
                return;
            }

            foreach (var result in await Service.DiscoverSyncCommandsAsync(options))
            {
                // Sections and rows are bound collections, so each result is handled back on the
                // main thread after the discovery await.
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                var section = AutoPropertyProxy.Allocate<SyncSectionViewModel>(_container, result);
                section.ModuleNamespace = ModuleNamespace;
                // CreateRow returns null for command types without a row view model; those
                // commands are left out, and a section left with no rows is not shown.
                foreach (var row in result.CommandBuilderResult.Commands.Select(CreateRow).Where(r => r != null))
                {
                    row.CommandSection = section;
                    section.Commands.Add(row);
                }
                if (section.Commands.Count > 0)
                {
                    Sections.Add(section);
                }
            }

            // Roles and users are synced by the service itself; they are not part of ISVSService.
            if (Service is SYMENIAService service)
            {
                // Operations are grouped by module namespace, one section per module; an operation
                // with no module configuration falls into the group with a null namespace. Each
                // group holds at least one operation, so these sections are never empty.
                foreach (var module in (await service.DiscoverRoleSyncOperationsAsync(options)).GroupBy(o => o.ModuleConfiguration?.Namespace))
                {
                    var section = AutoPropertyProxy.Allocate<RoleSyncSectionViewModel>(o => o.ModuleNamespace = module.Key);
                    foreach (var operation in module)
                    {
                        var row = CreateRoleRow(operation);
                        row.OperationSection = section;
                        section.Operations.Add(row);
                    }
                    Sections.Add(section);
                }
                foreach (var module in (await service.DiscoverUserSyncOperationsAsync(options)).GroupBy(o => o.ModuleConfiguration?.Namespace))
                {
                    var section = AutoPropertyProxy.Allocate<UserSyncSectionViewModel>(o => o.ModuleNamespace = module.Key);
                    foreach (var operation in module)
                    {
                        var row = CreateUserRow(operation);
                        row.OperationSection = section;
                        section.Operations.Add(row);
                    }
                    Sections.Add(section);
                }
            }
            // The status counts sections, not single changes.
            Status = Sections.Count == 0 ? "No changes." : $"{Sections.Count} section(s) with changes.";
        }

        /// <summary>
        /// Validates the module files; what the file system validator logs (its logger keeps the messages) is listed.
        /// </summary>
        private async Task<bool> ValidateAsync(SyncTaskOptions options)
        {
            // The logger is requested under the validator's category; if the factory returns
            // something other than a ValidationTaskLogger, validation still runs but no messages
            // are listed.
            var validationLogger = _container.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(FilesystemValidator).FullName) as ValidationTaskLogger;
            // Messages of an earlier run are cleared so only this run's are shown.
            validationLogger?.Messages.Clear();
            // Validation uses the same Include and Exclude as the sync, so only the modules being
            // synced are checked.
            var valid = await Service.ValidateSerializationConfigurationAsync(new ValidateTaskOptions { Include = options.Include, Exclude = options.Exclude });
            foreach (var message in validationLogger?.Messages ?? Enumerable.Empty<ValidationTaskLogger.ValidationTaskMessage>())
            {
                ValidationMessages.Add(AutoPropertyProxy.Allocate<ValidationMessageViewModel>(o =>
                {
                    o.LogLevel = message.LogLevel;
                    o.Message = message.Message;
                }));
            }
            return valid;
        }

        private async Task ExecuteSelectedAsync()
        {
            // Item sections run one after another, each with a single call for its selected
            // commands through the section's own builder operation.
            foreach (var section in Sections.OfType<SyncSectionViewModel>())
            {
                // Completed rows are skipped, so running again after a failure does not repeat
                // what already ran.
                var selected = section.Commands.Where(c => c.IsSelected == true && !c.Completed).ToList();
                if (selected.Count > 0)
                {
                    await Service.ExecuteCommandsAsync(section.ExecutableCommandBuilder.Operation, selected.Select(c => c.ItemCommand));
                    // Rows are marked only after their call returns; if a call throws, Run ends
                    // the action there and earlier sections stay marked.
                    selected.ForEach(c => c.Completed = true);
                }
            }

            // Roles run before users, each in one call for all selected operations across their
            // sections.
            if (Service is SYMENIAService service)
            {
                var roles = Sections.OfType<RoleSyncSectionViewModel>().SelectMany(s => s.Operations).OfType<RoleSyncOperationBase>()
                    .Where(o => o.IsSelected == true && !o.Completed).ToList();
                if (roles.Count > 0)
                {
                    await service.UpdateRolesAsync(roles.Select(r => r.RoleOperation), CreateOptions());
                    roles.ForEach(r => r.Completed = true);
                }
                var users = Sections.OfType<UserSyncSectionViewModel>().SelectMany(s => s.Operations).OfType<UserSyncOperationBase>()
                    .Where(o => o.IsSelected == true && !o.Completed).ToList();
                if (users.Count > 0)
                {
                    await service.UpdateUsersAsync(users.Select(u => u.UserOperation), CreateOptions());
                    users.ForEach(u => u.Completed = true);
                }
            }
            Status = "The selected changes are done.";
        }

        /// <summary>
        /// Maps each of the five tree command types to its row view model; any other command type
        /// gives null, which FetchChangesAsync drops.
        /// </summary>
        private IExecutableItemCommand CreateRow(IItemCommand command)
        {
            switch (command)
            {
                case CreateCommand create: return AutoPropertyProxy.Allocate<SyncCreateViewModel>(_container, create);
                case MoveCommand move: return AutoPropertyProxy.Allocate<SyncMoveViewModel>(_container, move);
                case RecycleCommand recycle: return AutoPropertyProxy.Allocate<SyncRecycleViewModel>(_container, recycle);
                case RenameCommand rename: return AutoPropertyProxy.Allocate<SyncRenameViewModel>(_container, rename);
                case UpdateCommand update: return AutoPropertyProxy.Allocate<SyncUpdateViewModel>(_container, update);
                default: return null;
            }
        }

        /// <summary>
        /// Any operation other than Add or Delete gets the update row.
        /// </summary>
        private static RoleSyncOperationBase CreateRoleRow(RoleSyncOperation operation)
        {
            switch (operation.Operation)
            {
                case RoleSyncOperationType.Add: return AutoPropertyProxy.Allocate<RoleSyncAddViewModel>(operation);
                case RoleSyncOperationType.Delete: return AutoPropertyProxy.Allocate<RoleSyncDeleteViewModel>(operation);
                default: return AutoPropertyProxy.Allocate<RoleSyncUpdateViewModel>(operation);
            }
        }

        /// <summary>
        /// Any operation other than Add or Delete gets the update row, as for roles.
        /// </summary>
        private static UserSyncOperationBase CreateUserRow(UserSyncOperation operation)
        {
            switch (operation.Operation)
            {
                case UserSyncOperationType.Add: return AutoPropertyProxy.Allocate<UserSyncAddViewModel>(operation);
                case UserSyncOperationType.Delete: return AutoPropertyProxy.Allocate<UserSyncDeleteViewModel>(operation);
                default: return AutoPropertyProxy.Allocate<UserSyncUpdateViewModel>(operation);
            }
        }
    }
}
