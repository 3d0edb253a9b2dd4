using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;
using SYMENIA.VSIX.Contracts;
using Task = System.Threading.Tasks.Task;

namespace SYMENIA.VSIX
{
    /// <summary>
    /// The extension's package: the one instance, the service container the extension resolves from, and
    /// the state of the open solution and the licence check.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [Guid(PackageGuidString)]
    public sealed class SVSVSIXPackage : AsyncPackage
    {
        public const string PackageGuidString = "A4B6F0C2-3C1D-4E49-9E62-2B8E3F7A51D4";

        private ISVSService _sicService;

        public static IServiceProvider Container { get; private set; }

        public static SVSVSIXPackage Instance { get; private set; }

        public static bool HasOpenedSolution { get; set; }

        /// <summary>False until the licence check passes.</summary>
        public static bool SYMENIALicensed { get; set; }

        public static Guid ProjectFactoryGuid { get; } = typeof(SYMENIAProjectFactory).GUID;

        /// <summary>Raised when the service of the open solution is replaced or dropped.</summary>
        public event EventHandler SICServiceChanged;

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
        public static void SetContainer(IServiceCollection services) => Container = services.BuildServiceProvider();

        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            Instance = this;
            await base.InitializeAsync(cancellationToken, progress);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SYMENIAService = null;
            }
            base.Dispose(disposing);
        }
    }
}
