using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using SYMENIA.VSIX.Dialogs.Contracts;

namespace SYMENIA.VSIX.Licensing
{
    /// <summary>
    /// Writes what the licence check reports to the output window and shows its messages in the licence
    /// dialog. There is no licence server here, so the failure messages are logged rather than sent.
    /// </summary>
    internal class LicenseFailureLogger : ILicenseFailureLogger
    {
        private readonly ILogger _logger;
        private readonly ILicenseManager _licenseManager;

        public LicenseFailureLogger(ILoggerFactory loggerFactory, ILicenseManager licenseManager)
        {
            _logger = loggerFactory.CreateLogger("Licence");
            _licenseManager = licenseManager;
        }

        public void SendLicenseFailureMessages(string licenseKey, IEnumerable<string> messages)
        {
            foreach (var message in messages)
            {
                _logger.LogWarning(message);
            }
        }

        public void LogMessage(string message) => _logger.LogInformation(message);

        public void LogException(Exception ex) => _logger.LogError(ex, ex.Message);

        public void ShowLicenseFailureMessage(string message, string licenseType, int numDaysUntilExpire) =>
            _licenseManager.ShowLicenseMessage(message, licenseType, DateTime.Today.AddDays(numDaysUntilExpire));
    }
}
