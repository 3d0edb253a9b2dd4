// Stand-in for the licence library's Hedgehog.LicensingV3.Client types the extension calls: the validator and its
// failure exception. Activation always refuses, so the licence check stays in force and reports unlicensed.
using System;
using System.Collections.Generic;
using HedgehogDev.Library.LicenseManager;

namespace Hedgehog.LicensingV3.Client
{
    public class LicenseFailureException : Exception
    {
        public LicenseFailureException(string message, IEnumerable<string> failureLog) : base(message)
        {
            FailureLog = failureLog;
        }

        public IEnumerable<string> FailureLog { get; }
    }

    public static class LicenseValidator
    {
        public static DateTime GetActivationExpiration(SYMENIALicenseInfoStore store) => SYMENIALicenseInfoStore.GetLicenseInfo().ExpireDate;

        /// <summary>Always refuses: there is no licence server to activate against.</summary>
        public static bool ActivateLicense(SYMENIALicenseInfoStore store, int timeoutSeconds, bool includeTrial)
        {
            store.Log("Activation refused: no licence server is available.");
            return false;
        }
    }
}
