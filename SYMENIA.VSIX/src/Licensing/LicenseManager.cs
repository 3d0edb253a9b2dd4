using System;
using HedgehogDev.Library.LicenseManager;
using Microsoft.Extensions.DependencyInjection;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.Dialogs.Contracts;
using SYMENIA.VSIX.Dialogs.ViewModels;
using SYMENIA.VSIX.Dialogs.Windows;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.Licensing
{
    /// <summary>
    /// The licence dialog: shows a licence message (or none, from "View licence"), takes a key and company,
    /// stores them under the product's key and checks the licence again. Also the key provider the check
    /// reads the stored key through.
    /// </summary>
    internal class LicenseManager : ILicenseManager, ILicenseKeyProvider
    {
        private readonly IServiceProvider _container;

        public LicenseManager(IServiceProvider container)
        {
            _container = container;
        }

        public bool UpdateLicenseDialog() => ShowLicenseDialog(null, null, null);

        public void ShowLicenseMessage(string message, string licenseType, DateTime expireDate) => ShowLicenseDialog(message, licenseType, expireDate);

        public void SaveLicense(string licenseKey, string companyName)
        {
            using (var key = SYMENIALicenseSupport.OpenProductKey(SYMENIALicenseSupport.GetProductName(), true))
            {
                key.SetValue(SYMENIALicenseSupport.KEY_VALUE_NAME, licenseKey);
                key.SetValue(SYMENIALicenseSupport.OWNER_VALUE_NAME, companyName ?? string.Empty);
            }
        }

        /// <summary>
        /// OK with a key stores it and runs the licence check again; the result becomes SYMENIALicensed.
        /// </summary>
        private bool ShowLicenseDialog(string message, string licenseType, DateTime? expireDate)
        {
            var model = AutoPropertyProxy.Allocate<LicenseViewModel>(o =>
            {
                o.Message = message;
                o.LicenseType = licenseType;
                o.ExpireDate = expireDate?.ToShortDateString();
            });
            if (_container.GetRequiredService<IVSIXService>().ShowDialog(new LicenseWindow { DataContext = model }) != 1
                || string.IsNullOrWhiteSpace(model.LicenseKey))
            {
                return false;
            }

            SaveLicense(model.LicenseKey.Trim(), model.CompanyName);
            SVSVSIXPackage.SYMENIALicensed = SYMENIALicenseSupport.ValidateTDSLicense(this, _container.GetRequiredService<ILicenseFailureLogger>());
            return SVSVSIXPackage.SYMENIALicensed;
        }
    }
}
