/*
 * Contract for reporting license failures: sending messages tied to a license key, logging text or
 * exceptions, and showing a failure message with the license type and days left before expiry.
 */
using System;
using System.Collections.Generic;

namespace SYMENIA.VSIX.Licensing
{
    public interface ILicenseFailureLogger
    {
        void SendLicenseFailureMessages(string licenseKey, IEnumerable<string> messages);

        void LogMessage(string message);

        void LogException(Exception ex);

        void ShowLicenseFailureMessage(string message, string licenseType, int numDaysUntilExpire);

    }
}
