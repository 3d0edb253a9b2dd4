/*
 * The tool window pane hosts the module explorer control and binds it to a view model once a
 * service container is available. SetContainer is reached from the package's service-changed event
 * and from OnShow. It shows a loading or licence-expired placeholder, or builds the real model
 * once, registers its context-menu commands, subscribes to service disposal and then refreshes it.
 * Command handlers are cached in a static dictionary, so later setups reattach existing handlers
 * to the current container and model rather than adding their menu commands again. When the
 * service disposes, the model's tree is cleared on the main thread and the model dropped, so the
 * next SetContainer builds a fresh one.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SYMENIA.WPFLibrary.Support;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers;
using SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers.OpenFolder;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.ViewModels;
using SYMENIA.VSIX.Telemetry;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;

namespace SYMENIA.VSIX.SitecoreModuleExplorer
{
    /// <summary>
    /// This class implements the tool window exposed by this package and hosts a user control.
    ///
    /// In Visual Studio tool windows are composed of a frame (implemented by the shell) and a pane, 
    /// usually implemented by the package implementer.
    ///
    /// This class derives from the ToolWindowPane class provided from the MPF in order to use its 
    /// implementation of the IVsWindowPane interface.
    /// </summary>
    [Guid("eed0cfb5-35c7-4542-bf70-e7cc39715c84")]
    public class SitecoreModuleExplorerWindow : ToolWindowPane, IVsWindowFrameNotify3
    {
        /// <summary>
        /// Static, so the cache belongs to the type rather than a window instance; each handler
        /// type is added to the command service once, and every later model only reattaches it.
        /// </summary>
        private static Dictionary<Type, ISitecoreModuleCommandHandler> _registeredCommands = new Dictionary<Type, ISitecoreModuleCommandHandler>();
        private SitecoreModuleExplorerWindowControl _control;
        /// <summary>
        /// Null until a licensed setup with an opened solution succeeds; set back to null when the
        /// service is missing or disposing, which makes the next SetContainer rebuild it.
        /// </summary>
        private SitecoreModuleExplorerViewModel _model = null;
        /// <summary>
        /// Stays null until setup gets past the licence and service checks; OnShow uses null here
        /// to decide whether to run setup.
        /// </summary>
        private IServiceProvider _container = null;
        private IVSIXService _vsixService;
        private ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SitecoreModuleExplorerWindow"/> class.
        /// </summary>
        public SitecoreModuleExplorerWindow() : base(null)
        {
            this.Caption = Resources.SitecoreModuleExplorerWindowTitle;

            this._control = new SitecoreModuleExplorerWindowControl();
            this.Content = this._control;

            // Subscribing in the constructor lets the window rebind whenever the package's service
            // changes, even if it was shown before any container existed.
            SVSVSIXPackage.Instance.SICServiceChanged += VSIXPackage_SICServiceChanged;
        }

        private void VSIXPackage_SICServiceChanged(object sender, EventArgs e)
        {
            this.SetContainer(SVSVSIXPackage.Container);
        }

        internal void SetContainer(IServiceProvider container)
        {
            if (!SVSVSIXPackage.HasOpenedSolution)
            {
                // Placeholder proxies get a single flag and are not stored in _model, so once a
                // solution is open and licensed the real model is still built.
                _control.DataContext = AutoPropertyProxy.Allocate<SitecoreModuleExplorerViewModel>(o => o.LoadingForm = true, container);
                return;
            }

            if (!SVSVSIXPackage.SYMENIALicensed)
            {
                _control.DataContext = AutoPropertyProxy.Allocate<SitecoreModuleExplorerViewModel>(o => o.LicenseExpired = true, container);
                return;
            }
            _logger = container.GetService<ILoggerFactory>().CreateLogger("Sitecore module explorer");
            ISVSService symeniaService = container.GetService<ISVSService>();
            // Without the service the model is dropped but DataContext is left as it was.
            if (symeniaService == null)
            {
                _model = null;
                return;
            }
            EventManager.AddEvent(new Event
            {
                EventID = EventIDs.SYMENIAModuleExplorer
            });

            _container = container;
            try
            {
                // The model and its menu commands are built only on the first successful call;
                // later calls, such as after a service change, just refresh the existing model.
                if (_model == null)
                {
                    _model = AutoPropertyProxy.Allocate<SitecoreModuleExplorerViewModel>(container);
                    this.CreateMenuCommands(container, _model);

                    //Fill page with data
                    _control.DataContext = _model;

                    // Disposal resets _model, so the next setup builds a new model and subscribes
                    // to the then-current service.
                    symeniaService.ServiceDisposing += SICService_ServiceDisposing;

                    _vsixService = _container.GetService<IVSIXService>();
                }
                _model.Refresh();
            }
            catch (Exception ex)
            {
                // Failures while building or refreshing are logged and not rethrown, so the window
                // events that call SetContainer don't fail with them.
                _logger.LogError(ex, "Failed to set container on Sitecore module explorer");
            }
        }

        /// <summary>
        /// _container was set just before this call, so it is the same container as the parameter;
        /// the view model receives the command service and menu group so the control can open the
        /// shortcut menu at the mouse.
        /// </summary>
        private void CreateMenuCommands(IServiceProvider container, IOleMenuCommandServiceProvider menuCommandServiceProvider)
        {
            //Create commands
            OleMenuCommandService commandService = (OleMenuCommandService)((IServiceProvider)container.GetService<SVSVSIXPackage>()).GetService<IMenuCommandService>();
            Guid menuGroupGuid = VSIXPackageIds.guidSitecoreModuleExplorerShortcutMenuCmdSet;

            this.AttachCommand<NewEnvironmentMenuCommand>(commandService, _container, _model);
            this.AttachCommand<RemoveEnvironmentMenuCommand>(commandService, _container, _model);
            this.AttachCommand<RefreshLoginMenuCommand>(commandService, _container, _model);
            this.AttachCommand<OpenFolderMenuCommand>(commandService, _container, _model);
            this.AttachCommand<ViewCodeMenuCommand>(commandService, _container, _model);
            this.AttachCommand<NewModuleMenuCommand>(commandService, _container, _model);
            this.AttachCommand<RemoveModuleMenuCommand>(commandService, _container, _model);
            this.AttachCommand<AddIncludeMenuCommand>(commandService, _container, _model);
            this.AttachCommand<AddRuleMenuCommand>(commandService, _container, _model);
            this.AttachCommand<RemoveIncludeMenuCommand>(commandService, _container, _model);
            this.AttachCommand<PushItemsMenuCommand>(commandService, _container, _model);
            this.AttachCommand<PushItemForModuleMenuCommand>(commandService, _container, _model);
            this.AttachCommand<PullItemsMenuCommand>(commandService, _container, _model);
            this.AttachCommand<PullItemForModuleMenuCommand>(commandService, _container, _model);
            this.AttachCommand<PublishEnvironmentMenuCommand>(commandService, _container, _model);
            this.AttachCommand<ConnectEnvironmentMenuCommand>(commandService, _container, _model);
            this.AttachCommand<AddRoleMenuCommand>(commandService, _container, _model);
            this.AttachCommand<RemoveRoleMenuCommand>(commandService, _container, _model);
            this.AttachCommand<CommandHandlers.Users.AddUserMenuCommand>(commandService, _container, _model);
            this.AttachCommand<CommandHandlers.Users.RemoveUserMenuCommand>(commandService, _container, _model);

            // Set after all handlers are attached, so the control only shows the menu once its
            // commands exist.
            menuCommandServiceProvider.OleMenuCommandService = commandService;
            menuCommandServiceProvider.MenuGroupGuid = menuGroupGuid;
            menuCommandServiceProvider.MenuGroupId = VSIXPackageIds.ModuleExplorerMenu;
        }

        private void AttachCommand<T>(OleMenuCommandService commandService, IServiceProvider container, SitecoreModuleExplorerViewModel model) where T : ISitecoreModuleCommandHandler
        {
            Type t = typeof(T);
            // A cached handler is only pointed at the new container and model, so each command is
            // added to the service once.
            if (_registeredCommands.TryGetValue(t, out var registeredHandler))
            {
                registeredHandler.ReAttachMenuCommand(container, model);
                return;
            }
            T instance = container.GetService<T>();
            if(instance == null)
            {
                // A handler missing from the container stops command creation here; SetContainer
                // catches and logs the exception, leaving later commands unattached.
                throw new Exception("Could not find " + t.Name + ". Please verify the service registration.");
            }
            _registeredCommands.Add(t, instance);
            commandService.AddCommand(instance.CreateMenuCommand(model));
        }

        private void SICService_ServiceDisposing(object sender, EventArgs e)
        {
            // The cleanup is queued onto the main thread because Root is bound to the control's
            // tree view.
            ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                // Clean up.
                this._model?.Root.Clear();
                this._model = null;
            });
        }

        #region IVsWindowFrameNotify3 Members

        /// <summary>
        /// Only the shown notification acts, and only while no setup has completed; placeholder
        /// states leave _container null, so each show retries setup.
        /// </summary>
        public int OnShow(int fShow)
        {
            if (fShow == (int)__FRAMESHOW.FRAMESHOW_WinShown)
            {
                if (_container == null)
                {
                    this.SetContainer(SVSVSIXPackage.Container);
                }
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The remaining frame notifications are acknowledged with S_OK and otherwise ignored.
        /// </summary>
        public int OnMove(int x, int y, int w, int h)
        {
            return VSConstants.S_OK;
        }

        public int OnSize(int x, int y, int w, int h)
        {
            return VSConstants.S_OK;
        }

        public int OnDockableChange(int fDockable, int x, int y, int w, int h)
        {
            return VSConstants.S_OK;
        }

        public int OnClose(ref uint pgrfSaveOptions)
        {
            return VSConstants.S_OK;
        }

        #endregion
    }
}
