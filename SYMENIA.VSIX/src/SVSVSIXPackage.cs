using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using HedgehogDev.Library.LicenseManager;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Sitecore.DevEx.Client;
using Sitecore.DevEx.Client.Services;
using Sitecore.DevEx.Configuration;
using Sitecore.DevEx.Configuration.Models;
using Sitecore.DevEx.Core.Client;
using Sitecore.DevEx.Extensibility.Serialization.Tasks;
using Sitecore.DevEx.Publishing.Client;
using Sitecore.DevEx.Serialization.Client;
using Sitecore.DevEx.Serialization.Client.Datasources.Filesystem.Formatting;
using Sitecore.DevEx.Serialization.Roles.Client;
using Sitecore.DevEx.Serialization.UserPredicate;
using Sitecore.DevEx.Serialization.UserPredicate.Interfaces;
using Sitecore.DevEx.Serialization.Users.Client.Models;
using Sitecore.DevEx.Serialization.Users.Client.Models.Interfaces;
using Sitecore.DevEx.Telemetry.Client.Abstractions;
using Sitecore.JalvaZa.VSIX_Shared.Telemetry;
using SYMENIA.PermissiveParser;
using SYMENIA.PermissiveParser.Contracts;
using SYMENIA.VSIX.Authentication;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.Dialogs.Contracts;
using SYMENIA.VSIX.Licensing;
using SYMENIA.VSIX.Logging;
using SYMENIA.VSIX.PermissiveParser;
using SYMENIA.VSIX.PermissiveParser.Contracts;
using SYMENIA.VSIX.PermissiveParser.Models;
using SYMENIA.VSIX.Project;
using SYMENIA.VSIX.PropertyPages;
using SYMENIA.VSIX.Serivces;
using SYMENIA.VSIX.Services;
using SYMENIA.VSIX.SitecoreModuleExplorer;
using SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers;
using SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers.OpenFolder;
using SYMENIA.VSIX.SitecoreModuleExplorer.CommandHandlers.Users;
using SYMENIA.VSIX.SitecoreModuleExplorer.Contracts;
using SYMENIA.VSIX.SitecoreModuleExplorer.Editors;
using SYMENIA.VSIX.SitecoreModuleExplorer.Editors.Users;
using SYMENIA.VSIX.SyncSYMENIAItems;
using SYMENIA.WPFLibrary.Support;
using SolutionEvents = Microsoft.VisualStudio.Shell.Events.SolutionEvents;
using Task = System.Threading.Tasks.Task;

[assembly: HedgehogDevProduct("SYMENIA")]

namespace SYMENIA.VSIX
{
    /// <summary>
    /// The extension's package: the one instance, the service container the extension resolves from, and
    /// the state of the open solution and the licence check. It registers the module explorer and sync tool
    /// windows, the editors of the module files, the menus (Menus.ctmenu from SYMENIA.VSIX.vsct), the project
    /// type and its property pages.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [InstalledProductRegistration("#110", "#112", "#100")]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [ProvideAutoLoad(VSConstants.UICONTEXT.SolutionExists_string, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideToolWindow(typeof(SitecoreModuleExplorerWindow), Style = VsDockStyle.Tabbed, Window = ToolWindowGuids.SolutionExplorer)]
    [ProvideToolWindow(typeof(SyncSICItemsWindow), Style = VsDockStyle.Tabbed, Window = ToolWindowGuids.Outputwindow)]
    [ProvideEditorFactory(typeof(SitecoreRootEditorFactory), 114)]
    [ProvideEditorFactory(typeof(ModuleEditorFactory), 114)]
    [ProvideEditorFactory(typeof(EnvironmentEditorFactory), 114)]
    [ProvideEditorFactory(typeof(IncludeEditorFactory), 114)]
    [ProvideEditorFactory(typeof(RulesEditorFactory), 114)]
    [ProvideEditorFactory(typeof(RoleEditorFactory), 114)]
    [ProvideEditorFactory(typeof(UserEditorFactory), 114)]
    [ProvideEditorExtension(typeof(SitecoreRootEditorFactory), ".json", 32)]
    [ProvideEditorExtension(typeof(ModuleEditorFactory), ".json", 32)]
    [ProvideEditorExtension(typeof(EnvironmentEditorFactory), ".sicenvironment", 50)]
    [ProvideEditorExtension(typeof(IncludeEditorFactory), IncludeEditorFactory.DOCUMENT_NAME_EXTENSION, 50)]
    [ProvideEditorExtension(typeof(RulesEditorFactory), RulesEditorFactory.DOCUMENT_NAME_EXTENSION, 50)]
    [ProvideEditorExtension(typeof(RoleEditorFactory), RoleEditorFactory.DOCUMENT_NAME_EXTENSION, 50)]
    [ProvideEditorExtension(typeof(UserEditorFactory), UserEditorFactory.DOCUMENT_NAME_EXTENSION, 50)]
    [ProvideEditorLogicalView(typeof(SitecoreRootEditorFactory), VSConstants.LOGVIEWID.Designer_string)]
    [ProvideEditorLogicalView(typeof(ModuleEditorFactory), VSConstants.LOGVIEWID.Designer_string)]
    [ProvideEditorLogicalView(typeof(EnvironmentEditorFactory), VSConstants.LOGVIEWID.Designer_string)]
    [ProvideEditorLogicalView(typeof(IncludeEditorFactory), VSConstants.LOGVIEWID.Designer_string)]
    [ProvideEditorLogicalView(typeof(RulesEditorFactory), VSConstants.LOGVIEWID.Designer_string)]
    [ProvideEditorLogicalView(typeof(RoleEditorFactory), VSConstants.LOGVIEWID.Designer_string)]
    [ProvideEditorLogicalView(typeof(UserEditorFactory), VSConstants.LOGVIEWID.Designer_string)]
    [ProvideProjectFactory(typeof(SYMENIAProjectFactory), "SYMENIA Project", "SYMENIA Project Files (*.symeniaproj);*.symeniaproj",
        "symeniaproj", "symeniaproj", @".\ProjectTemplates", LanguageVsTemplate = "SYMENIA")]
    [ProvideObject(typeof(SYMENIAGeneralPropertyPage))]
    [ProvideObject(typeof(SYMENIASerializationPackagePropertyPage))]
    [ProvideObject(typeof(SYMENIASerializationPushPropertyPage))]
    [ProvideObject(typeof(SYMENIAPublishingPropertyPage))]
    [ProvideObject(typeof(SYMENIARebuildIndexPropertyPage))]
    [Guid(PackageGuidString)]
    public sealed class SVSVSIXPackage : AsyncPackage
    {
        // The class's Guid attribute uses this constant, so changing it gives the package a new
        // identity.
        public const string PackageGuidString = "A4B6F0C2-3C1D-4E49-9E62-2B8E3F7A51D4";

        private ISVSService _sicService;
        private ILogger _logger;

        // Null until InitializeAsync builds it. Anything running earlier has to cope with null.
        public static IServiceProvider Container { get; private set; }

        public static SVSVSIXPackage Instance { get; private set; }

        public static bool HasOpenedSolution { get; set; }

        /// <summary>False until the licence check passes.</summary>
        public static bool SYMENIALicensed { get; set; }

        public static Guid ProjectFactoryGuid { get; } = typeof(SYMENIAProjectFactory).GUID;

        /// <summary>Raised when the service of the open solution is replaced or dropped.</summary>
        public event EventHandler SICServiceChanged;

        // The outgoing service is disposed before the new one is stored, and listeners are told
        // afterwards. Assigning null just drops the service.
        public ISVSService SYMENIAService
        {
            get => _sicService;
            set
            {
                _sicService?.Dispose();
                _sicService = value;
                SICServiceChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds the container from the registrations the extension makes before its windows and editors start.
        /// </summary>
        public static void SetContainer(IServiceCollection services) => Container = new ExtensionContainer(services.BuildServiceProvider());

        /// <summary>
        /// The extension's container: the open solution's service comes from the package (it changes with the
        /// solution and is not the container's to dispose), all else from the built provider.
        /// </summary>
        private sealed class ExtensionContainer : IServiceProvider
        {
            private readonly IServiceProvider _services;

            public ExtensionContainer(IServiceProvider services) => _services = services;

            /// <summary>
            /// ISVSService is looked up on every call, so resolvers get the current solution's
            /// service, which may be null. Asking for IServiceProvider returns this wrapper, so
            /// objects created through it resolve the same way.
            /// </summary>
            public object GetService(Type serviceType) =>
                serviceType == typeof(ISVSService) ? Instance?.SYMENIAService
                : serviceType == typeof(IServiceProvider) ? this
                : _services.GetService(serviceType);
        }

        /// <summary>
        /// The start: container, output-window logging, licence check, editors, project type, the two
        /// commands that are not in the tree's context menu, and the solution's service.
        /// </summary>
        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            // Set before the first await, so anything resolved during start-up can reach the
            // package through the container.
            Instance = this;
            await base.InitializeAsync(cancellationToken, progress);
            SetContainer(CreateServices(this));
            var storage = Container.GetRequiredService<IConfigurationStorage>();
            // Settings start empty. They are replaced from sitecore.json when a solution that has
            // one opens.
            storage.Settings = new Settings();
            storage.CliAssemblyVersion = Container.GetRequiredService<IAssemblyService>().GetAssemblyVersion(typeof(SVSVSIXPackage));
            // From here on the code runs on the UI thread, which the licence dialog, the factory
            // registrations and the solution query rely on.
            await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

            _logger = Container.GetRequiredService<ILoggerFactory>().CreateLogger("SYMENIA");
            // Relay commands log through this static site, so it must be set before any command is
            // created.
            RelayCommandLoggerSite.Logger = _logger;
            SYMENIALicensed = SYMENIALicenseSupport.ValidateTDSLicense(Container.GetRequiredService<ILicenseKeyProvider>(), Container.GetRequiredService<ILicenseFailureLogger>());
            // The agreement is shown only when the key validates. Declining it leaves the
            // extension unlicensed.
            if (SYMENIALicensed && !SYMENIALicenseSupport.AcceptedLicenseAgreement())
            {
                SYMENIALicensed = SYMENIALicenseSupport.ShowLicenseAgreement(Container.GetRequiredService<IVSIXService>());
            }
            _logger.LogInformation("Licence check: {0}", SYMENIALicensed ? "licensed" : "not licensed");

            // The attributes above only map extensions to factories. The factories themselves must
            // be registered here before such documents can open.
            RegisterEditorFactory(new SitecoreRootEditorFactory());
            RegisterEditorFactory(new ModuleEditorFactory());
            RegisterEditorFactory(new EnvironmentEditorFactory());
            RegisterEditorFactory(new IncludeEditorFactory());
            RegisterEditorFactory(new RulesEditorFactory());
            RegisterEditorFactory(new RoleEditorFactory());
            RegisterEditorFactory(new UserEditorFactory());
            RegisterProjectFactory(new SYMENIAProjectFactory(this));

            // Both commands take the container, so they come after SetContainer.
            await SitecoreModuleExplorerWindowCommand.InitializeAsync(Container);
            await EditModuleJsonCommand.InitializeAsync(Container);

            // Subscribed before the check below. If a solution opens in between, both paths may
            // run, and the second call replaces the first call's service.
            SolutionEvents.OnAfterOpenSolution += (s, e) => OpenSolutionService();
            SolutionEvents.OnAfterCloseSolution += (s, e) => CloseSolutionService();
            var solution = (IVsSolution)await GetServiceAsync(typeof(SVsSolution));
            // With background loading, a solution may already be open before the package starts,
            // so its state is read once here. A failed query or a non-bool value counts as closed.
            if (ErrorHandler.Succeeded(solution.GetProperty((int)__VSPROPID.VSPROPID_IsSolutionOpen, out var isOpen)) && isOpen is bool open && open)
            {
                OpenSolutionService();
            }
        }

        /// <summary>
        /// The container of the extension: the command-line program's parts through their own registrations,
        /// the extension's services, handlers and licence objects.
        /// </summary>
        private static IServiceCollection CreateServices(SVSVSIXPackage package)
        {
            // Forwarding registrations return one instance under every interface: one file cache
            // for three service types, one LicenseManager for three. The view model cache is
            // created from Container, so it sees the package's ISVSService.
            var services = new ServiceCollection()
                .AddSingleton(package)
                .AddSingleton<IVSIXService, VSIXService>()
                // The logger factory's own shell service logs nowhere, as the shared one needs the factory.
                .AddSingleton<ILoggerFactory>(new SYMENIAAddInLoggerFactory(new VSIXService(NullLoggerFactory.Instance)))
                .AddSingleton(typeof(ILogger<>), typeof(Logger<>))
                .AddDevExConfiguration()
                .AddSitecoreApiClient()
                .AddSerialization()
                .AddRoleSerialization()
                .AddPublishing()
                .AddSingleton<IConfigurationStorage, ConfigurationStorage>()
                .AddSingleton<ITelemetryClient, SitecoreCdpTelemetryClientStub>()
                .AddSingleton<IRoleSerializationFormatter, YamlRoleSerializationFormatter>()
                .AddSingleton<IUserSerializationFormatter, YamlUserSerializationFormatter>()
                .AddSingleton<IUserPredicateConfigurationFactory, UserPredicateConfigurationFactory>()
                .AddTransient<WatchTask>()
                .AddSingleton<VSIXSVSStructureFileCache>()
                .AddSingleton<IVSIXSVSStructureFileCache>(c => c.GetRequiredService<VSIXSVSStructureFileCache>())
                .AddSingleton<ISVSStructureFileCache>(c => c.GetRequiredService<VSIXSVSStructureFileCache>())
                .AddSingleton<ISVSConfigurationParser<VSIXRootConfig>, SYMENIAConfigurationParser<VSIXRootConfig, VSIXModuleConfig>>()
                .AddSingleton<ISVSConfigViewModelCache>(c => ActivatorUtilities.CreateInstance<SYMENIAConfigViewModelCache>(Container))
                .AddSingleton<IAuthenticationService, AuthenticationService>()
                .AddSingleton<IDirectoryPathService, DirectoryPathService>()
                .AddSingleton<SYMENIAServiceFactory>()
                .AddSingleton<LicenseManager>()
                .AddSingleton<ILicenseManager>(c => c.GetRequiredService<LicenseManager>())
                .AddSingleton<ILicenseKeyProvider>(c => c.GetRequiredService<LicenseManager>())
                .AddSingleton<ILicenseFailureLogger, LicenseFailureLogger>();

            // The context-menu handlers of the module explorer tree (SitecoreModuleExplorerWindow.CreateMenuCommands),
            // given the extension's container.
            services
                .AddOnExtensionContainer<NewEnvironmentMenuCommand>()
                .AddOnExtensionContainer<RemoveEnvironmentMenuCommand>()
                .AddOnExtensionContainer<RefreshLoginMenuCommand>()
                .AddOnExtensionContainer<OpenFolderMenuCommand>()
                .AddOnExtensionContainer<ViewCodeMenuCommand>()
                .AddOnExtensionContainer<NewModuleMenuCommand>()
                .AddOnExtensionContainer<RemoveModuleMenuCommand>()
                .AddOnExtensionContainer<AddIncludeMenuCommand>()
                .AddOnExtensionContainer<AddRuleMenuCommand>()
                .AddOnExtensionContainer<RemoveIncludeMenuCommand>()
                .AddOnExtensionContainer<PushItemsMenuCommand>()
                .AddOnExtensionContainer<PushItemForModuleMenuCommand>()
                .AddOnExtensionContainer<PullItemsMenuCommand>()
                .AddOnExtensionContainer<PullItemForModuleMenuCommand>()
                .AddOnExtensionContainer<PublishEnvironmentMenuCommand>()
                .AddOnExtensionContainer<ConnectEnvironmentMenuCommand>()
                .AddOnExtensionContainer<AddRoleMenuCommand>()
                .AddOnExtensionContainer<RemoveRoleMenuCommand>()
                .AddOnExtensionContainer<AddUserMenuCommand>()
                .AddOnExtensionContainer<RemoveUserMenuCommand>();
            // Returned unbuilt. SetContainer builds the provider and wraps it.
            return services;
        }

        /// <summary>
        /// A solution with sitecore.json in its folder gets a service; the root path keeps its trailing
        /// separator, as the view models take both Path.Combine and Path.GetDirectoryName of it.
        /// </summary>
        private void OpenSolutionService()
        {
            // Reads the DTE and raises SICServiceChanged, so it has to run on the UI thread.
            ThreadHelper.ThrowIfNotOnUIThread();
            HasOpenedSolution = true;
            var solutionFile = Container.GetRequiredService<IVSIXService>().GetDTE2().Solution?.FullName;
            // Null when the solution has no file name. C:\src\a.sln gives C:\src\.
            var root = string.IsNullOrEmpty(solutionFile) ? null : Path.GetDirectoryName(solutionFile) + Path.DirectorySeparatorChar;
            try
            {
                if (root != null && File.Exists(Path.Combine(root, "sitecore.json")))
                {
                    // The settings are replaced before the service is created. Run blocks the UI
                    // thread until the read completes.
                    Container.GetRequiredService<IConfigurationStorage>().Settings = JoinableTaskFactory.Run(
                        () => Container.GetRequiredService<IRootConfigurationManager>().ReadRootConfiguration(Path.Combine(root, "sitecore.json"))).Settings;
                }
                // Without sitecore.json the setter still runs with null, which disposes the
                // previous solution's service.
                SYMENIAService = root != null && File.Exists(Path.Combine(root, "sitecore.json"))
                    ? Container.GetRequiredService<SYMENIAServiceFactory>().CreateSICService(root)
                    : null;
            }
            catch (Exception ex)
            {
                // A failed read or a failed service creation is logged, and the solution stays
                // open with no service.
                _logger.LogError(ex, "Could not load the configuration in {0}", root);
                SYMENIAService = null;
            }
        }

        private void CloseSolutionService()
        {
            HasOpenedSolution = false;
            // Setting null disposes the service and notifies listeners.
            SYMENIAService = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the current service and raises SICServiceChanged before the package
                // itself is disposed.
                SYMENIAService = null;
            }
            base.Dispose(disposing);
        }
    }
}
