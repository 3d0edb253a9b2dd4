using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.Contracts;
using System;
using System.ComponentModel.Design;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace SYMENIA.VSIX.SitecoreModuleExplorer
{
    /// <summary>
    /// Command handler
    /// </summary>
    internal sealed class SitecoreModuleExplorerWindowCommand
    {
        private readonly IServiceProvider _container;
        /// <summary>
        /// Command ID.
        /// </summary>
        public const int CommandId = 0x0105;

        /// <summary>
        /// Command menu group (command set GUID).
        /// </summary>
        public static readonly Guid CommandSet = new Guid("727106ce-f68e-480d-90b6-ca9f04394a09");

        /// <summary>
        /// Initializes a new instance of the <see cref="SitecoreModuleExplorerWindowCommand"/> class.
        /// Adds our command handlers for menu (commands must exist in the command table file)
        /// </summary>
        /// <param name="container">Service container, not null.</param>
        /// <param name="commandService">Command service to add command to, not null.</param>
        private SitecoreModuleExplorerWindowCommand(IServiceProvider container, OleMenuCommandService commandService)
        {
            // Kept for BeforeQueryStatus and Execute, which resolve services on every call.
            this._container = container ?? throw new ArgumentNullException(nameof(container));
            commandService = commandService ?? throw new ArgumentNullException(nameof(commandService));

            // CommandSet and CommandId must match the entry in the command table, or the menu item
            // never binds.
            var menuCommandID = new CommandID(CommandSet, CommandId);
            var menuItem = new OleMenuCommand(this.Execute, menuCommandID);
            menuItem.BeforeQueryStatus += MenuItem_BeforeQueryStatus;
            commandService.AddCommand(menuItem);
        }

        /// <summary>
        /// The item is hidden only when no ISVSService exists and the product is licensed.
        /// Unlicensed users still see it, so they can open the window and read the licence notice.
        /// </summary>
        private void MenuItem_BeforeQueryStatus(object sender, EventArgs e)
        {
            if(!(sender is OleMenuCommand myCommand))
            {
                return;
            }
            if (_container.GetService<ISVSService>() == null && SVSVSIXPackage.SYMENIALicensed)
            {
                myCommand.Visible = false;
                return;
            }
            myCommand.Visible = true;

        }

        /// <summary>
        /// Gets the instance of the command.
        /// </summary>
        public static SitecoreModuleExplorerWindowCommand Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes the singleton instance of the command.
        /// </summary>
        /// <param name="container">Service container, not null.</param>
        public static async Task InitializeAsync(IServiceProvider container)
        {
            // Switch to the main thread - the call to AddCommand in SitecoreModuleExplorerWindowCommand's constructor requires
            // the UI thread.
            SVSVSIXPackage package = container.GetService<SVSVSIXPackage>();
            // AddCommand in the constructor needs the UI thread. DisposalToken cancels the switch
            // if the package is shutting down.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync(package.DisposalToken);

            // The "as" cast yields null for any other service type, and the constructor then
            // throws ArgumentNullException.
            OleMenuCommandService commandService = await package.GetServiceAsync(typeof(IMenuCommandService)) as OleMenuCommandService;
            Instance = new SitecoreModuleExplorerWindowCommand(container, commandService);
        }

        /// <summary>
        /// Shows the tool window when the menu item is clicked.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event args.</param>
        private void Execute(object sender, EventArgs e)
        {
            SVSVSIXPackage package = this._container.GetService<SVSVSIXPackage>();
            package.JoinableTaskFactory.RunAsync(async delegate
            {
                // Get the instance number 0 of this tool window. This window is single instance so this instance
                // is actually the only one.
                // The last flag is set to true so that if the tool window does not exists it will be created.
                ToolWindowPane window = await package.ShowToolWindowAsync(typeof(SitecoreModuleExplorerWindow), 0, true, package.DisposalToken);
                if (window == null || window.Frame == null)
                {
                    throw new NotSupportedException("Cannot create tool window");
                }

                // SetContainer assigns WPF data contexts, which must happen on the UI thread.
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                var moduleExplorerWindow = (SitecoreModuleExplorerWindow)window;
                // This runs on every invocation, so each click also refreshes the model, not just
                // the first show.
                moduleExplorerWindow.SetContainer(this._container);

                // A failing HRESULT from Show is turned into an exception inside the joinable
                // task.
                Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(((Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame)window.Frame).Show());
            });

        }



    }
}
