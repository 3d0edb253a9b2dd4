/*
 * Contract for showing the license update dialog, displaying a license message with its type and
 * expiry date, and saving a license key with a company name.
 */
using System;

namespace SYMENIA.VSIX.Dialogs.Contracts
{
    public interface ILicenseManager
    {
        bool UpdateLicenseDialog();

        void ShowLicenseMessage(string message, string licenseType, DateTime expireDate);

        void SaveLicense(string licenseKey, string companyName);
    }
}
