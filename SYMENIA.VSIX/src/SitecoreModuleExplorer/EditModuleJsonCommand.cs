using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace SYMENIA.VSIX.SitecoreModuleExplorer
{
    /// <summary>
    /// Command handler
    /// </summary>
    public class EditModuleJsonCommand
    {
        /// <summary>
        /// Command ID.
        /// </summary>
        public const int CommandId = VSIXPackageIds.cmdidEditModuleJsonFile;

        /// <summary>
        /// Command menu group (command set GUID).
        /// </summary>
        public static readonly Guid CommandSet = VSIXPackageIds.guidSYMENIASolutionFileCommandMenu;

        /// <summary>
        /// Service provider used to resolve services, not null.
        /// </summary>
        private readonly IServiceProvider _container;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditModuleJsonCommand"/> class.
        /// Adds our command handlers for menu (commands must exist in the command table file)
        /// </summary>
        /// <param name="container">The service owner.</param>
        /// <param name="commandService">Command service to add command to, not null.</param>
        private EditModuleJsonCommand(IServiceProvider container, OleMenuCommandService commandService)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            commandService = commandService ?? throw new ArgumentNullException(nameof(commandService));

            var menuCommandID = new CommandID(CommandSet, CommandId);
            var menuItem = new OleMenuCommand(this.Execute, menuCommandID);

            menuItem.BeforeQueryStatus += MenuItem_BeforeQueryStatus;
            commandService.AddCommand(menuItem);
        }

        /// <summary>
        /// Runs each time the menu is about to show. Any failed check hides the command, so it
        /// appears only for a JSON file in a module of a loaded, editable configuration.
        /// </summary>
        private void MenuItem_BeforeQueryStatus(object sender, EventArgs e)
        {
            var menuCommand = sender as OleMenuCommand;
            if (_container.GetService<ISVSService>() == null)
            {
                menuCommand.Visible = false;
                return;
            }

            var vsixService = _container.GetService<IVSIXService>();
            var selectedFilePath = vsixService.GetSelectedUiHierarchyItemPath();
            if (string.IsNullOrEmpty(selectedFilePath))
            {
                menuCommand.Visible = false;
                return;
            }

            var extension = Path.GetExtension(selectedFilePath);
            // The match ignores case, so ".json" and ".Json" both pass. A path without an
            // extension yields an empty string and is hidden.
            if (extension.ToUpperInvariant() != ".JSON")
            {
                menuCommand.Visible = false;
                return;
            }

            var sicCache = SVSVSIXPackage.Container.GetService<ISVSConfigViewModelCache>();
            var rootViewModel = sicCache.GetRootViewModel();
            // A missing configuration, or one marked read-only, offers nothing to edit.
            if (rootViewModel == null || rootViewModel.ModelReadOnly)
            {
                menuCommand.Visible = false;
                return;
            }
            ModuleExplorerModuleViewModel moduleViewModel = null;
            // The handler must set visibility before it returns, so the async lookup is waited on
            // synchronously. JoinableTaskFactory.Run avoids a deadlock if the lookup needs the UI
            // thread.
            ThreadHelper.JoinableTaskFactory.Run(async () =>
            {
                moduleViewModel = await sicCache.GetModuleByFilenameAsync(selectedFilePath).ConfigureAwait(false);
            });
            // The file belongs to no module of the configuration.
            if (moduleViewModel == null)
            {
                menuCommand.Visible = false;
                return;
            }

            // Set explicitly because the same menu item is reused, and an earlier query may have
            // hidden it.
            menuCommand.Visible = true;
        }

        /// <summary>
        /// Gets the instance of the command.
        /// </summary>
        public static EditModuleJsonCommand Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes the singleton instance of the command.
        /// </summary>
        /// <param name="container">Service provider, not null.</param>
        public static async Task InitializeAsync(IServiceProvider container)
        {
            var package = container.GetService<SVSVSIXPackage>();
            // Switch to the main thread - the call to AddCommand in EditModuleJsonCommand's constructor requires
            // the UI thread.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync(package.DisposalToken);

            // ConfigureAwait(true) keeps the continuation on the UI thread for AddCommand. A
            // failed cast yields null, and the constructor then throws.
            var commandService = await package.GetServiceAsync(typeof(IMenuCommandService)).ConfigureAwait(true) as OleMenuCommandService;
            Instance = new EditModuleJsonCommand(container, commandService);
        }

        /// <summary>
        /// This function is the callback used to execute the command when the menu item is clicked.
        /// See the constructor to see how the menu item is associated with this function.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void Execute(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();

            var vsixService = _container.GetService<IVSIXService>();
            var selectedFilePath = vsixService.GetSelectedUiHierarchyItemPath();
            var dte = vsixService.GetDTE2();
            // The selection is read again at click time. The file opens as raw text rather than in
            // another editor registered for it.
            dte.ItemOperations.OpenFile(selectedFilePath, EnvDTE.Constants.vsViewKindTextView);
        }
    }
}
