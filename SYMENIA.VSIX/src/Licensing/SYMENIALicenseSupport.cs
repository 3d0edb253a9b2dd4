/*
 * Checks and refreshes the product's license activation, and records acceptance of the license
 * agreement in the registry. ValidateTDSLicense runs under a lock and reads the stored activation.
 * If the license type, expiry or activation version no longer fits, it downloads a new activation
 * in the foreground; otherwise it returns true at once and queues a refresh on a thread-pool
 * thread. DownloadNewActivationKey retries activation a bounded number of times, then rereads the
 * stored license info and picks a failure or expiry-warning message. It stamps when that message
 * was shown and hands it to the logger. The remaining helpers open the machine-wide product
 * registry keys, read the product name from an assembly attribute, and compare or store the
 * accepted agreement version against the executing assembly's file version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using HedgehogDev.Library.LicenseManager;
using Hedgehog.LicensingV3.Client;
using Microsoft.Win32;
using SYMENIA.VSIX.Contracts;
using SYMENIA.VSIX.Dialogs.ViewModels;
using SYMENIA.VSIX.Dialogs.Windows;
using SYMENIA.WPFLibrary.Support;

namespace SYMENIA.VSIX.Licensing
{
    internal static class SYMENIALicenseSupport
    {
        #region Private members

        /// <summary>
        /// Serializes ValidateTDSLicense calls, so a foreground download makes other callers wait;
        /// the background refresh it queues runs later on a pool thread and does not take this
        /// lock.
        /// </summary>
        private static object _licenseCheckLock = new object();

        #endregion Private members

        #region Internal member

        internal const string KEY_VALUE_NAME = "Key";
        internal const string OWNER_VALUE_NAME = "Owner";
        internal const string LEGACY_PRODUCT_NAME = "Sitecore Visual Studio Integration 2.0";

        /// <summary>
        /// Name of the value in the per-user product key that holds the assembly file version for
        /// which the agreement was accepted; any other stored version counts as not accepted.
        /// </summary>
        internal const string ACCEPT_LICENSE_AGREEMENT = "AcceptSYMENIALicenseAgreementVersion";

        #endregion Internal members

        #region Internal methods

        /// <summary>
        /// Returns whether the license is usable. A stale or mismatched activation is replaced
        /// synchronously and that result is returned; otherwise it returns true immediately while a
        /// refresh runs in the background.
        /// </summary>
        internal static bool ValidateTDSLicense(ILicenseKeyProvider licenseKeyProvider, ILicenseFailureLogger logger)
        {
            lock (_licenseCheckLock)
            {
                var licenseInfoStore = new SYMENIALicenseInfoStore(licenseKeyProvider);
                var currentExpirationDate = LicenseValidator.GetActivationExpiration(licenseInfoStore);

                var licenseInfo = SYMENIALicenseInfoStore.GetLicenseInfo();
                var currentVersion = licenseInfoStore.Version;

                // Any one of three conditions forces a foreground download: the stored license
                // type fails the type check, the activation has expired, or the activation key was
                // issued for a version other than the current one.
                if (!SYMENIALicenseInfoStore.CheckLicenseType(licenseInfo) || DateTime.Now > currentExpirationDate || licenseInfo.ActivationKeyVerison != currentVersion)
                {
                    // download new
                    return DownloadNewActivationKey(licenseKeyProvider, logger, 10, false);
                }
                else
                {
                    // refresh opportunity
                    BackgroundDownloadNewActivationKey(licenseKeyProvider, logger);

                    return true;
                }
            }
        }

        /// <summary>
        /// Exceptions are swallowed so a failed refresh cannot escape the pool thread, where an
        /// unhandled exception would end the process; passing true as backgroundCheck suppresses
        /// the network-error dialog.
        /// </summary>
        private static void BackgroundDownloadNewActivationKey(ILicenseKeyProvider licenseKeyProvider, ILicenseFailureLogger logger)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback((ctx) =>
            {
                try
                {
                    DownloadNewActivationKey(licenseKeyProvider, logger, 10, true);
                }
                catch (Exception)
                {
                    // ignore all exceptions, we are just trying to make sure that the licrse gets updated
                }
            }));
        }

        /// <summary>
        /// Tries to activate with the license service, then derives and shows a message from the
        /// reread license info; it returns false on failure, and any exception is logged rather
        /// than thrown.
        /// </summary>
        private static bool DownloadNewActivationKey(ILicenseKeyProvider licenseKeyProvider, ILicenseFailureLogger logger, int serviceTimeoutSeconds, bool backgroundCheck)
        {
            try
            {
                var licenseInfoStore = new SYMENIALicenseInfoStore(licenseKeyProvider);

                int activationAttempLimit;

                var licenseInfo = SYMENIALicenseInfoStore.GetLicenseInfo();
                // Without stored info, or with an expiry of DateTime.MinValue, six is used instead
                // of one; see the loop for the number of attempts this gives.
                if (licenseInfo == null || licenseInfo.ExpireDate == DateTime.MinValue)
                {
                    activationAttempLimit = 6;
                }
                else
                {
                    activationAttempLimit = 1;
                }

                bool hasValidLicense = false;

                bool includeTrialLicense = true;

                var currentExpirationDate = LicenseValidator.GetActivationExpiration(licenseInfoStore);
                // Trial licenses are excluded once the current activation runs more than 100 whole
                // days ahead; an expiry 120 days away gives Days = 120 and excludes them, while
                // 100 days keeps them.
                if ((currentExpirationDate.Subtract(DateTime.Now).Days > 100))
                {
                    includeTrialLicense = false;
                }

                // The postfix decrement compares before subtracting, so a limit of 1 allows at
                // most two attempts (1 and 0 pass, -1 fails) and 6 allows at most seven; a
                // successful activation ends the loop early.
                while (activationAttempLimit-- >= 0 && !hasValidLicense)
                {
                    try
                    {
                        hasValidLicense = LicenseValidator.ActivateLicense(licenseInfoStore,
                            serviceTimeoutSeconds,
                            includeTrialLicense);
                    }
                    catch (WebException ex)
                    {
                        // A network error is logged, shown only for foreground checks and
                        // rethrown; this skips the message handling below and lands in the outer
                        // catch, which returns false.
                        string message = string.Format(Resources.License_LicenseCheckWebException, ex.Message);
                        logger.LogMessage(message);

                        if (!backgroundCheck)
                        {
                            logger.ShowLicenseFailureMessage(message, "", 1000);
                        }

                        SaveLicenseLog(logger, licenseInfoStore.GetLicenseCheckLog());

                        throw;
                    }
                    catch (LicenseFailureException ex)
                    {
                        // A rejected activation stops retrying but, unlike a network error, still
                        // falls through to the message handling below.
                        logger.LogMessage(string.Format(Resources.License_LicenseCheckFailed, ex.Message, DateTime.Now));

                        logger.SendLicenseFailureMessages(licenseInfoStore.LicenseKey, ex.FailureLog);

                        SaveLicenseLog(logger, licenseInfoStore.GetLicenseCheckLog());

                        break;
                    }
                }

                var newExpirationDate = LicenseValidator.GetActivationExpiration(licenseInfoStore);

                // get the license_info
                var licenseInfo2 = SYMENIALicenseInfoStore.GetLicenseInfo();

                var currentVersion = licenseInfoStore.Version;

                string message2 = string.Empty;

                // fix validation
                hasValidLicense = hasValidLicense && SYMENIALicenseInfoStore.CheckLicenseType(licenseInfo2);

                if (!hasValidLicense)
                {
                    SaveLicenseLog(logger, licenseInfoStore.GetLicenseCheckLog());

                    logger.SendLicenseFailureMessages(licenseInfoStore.LicenseKey, new List<string> { licenseInfo2.ToString(), licenseInfoStore.LoadActivation().ToString() });

                    message2 = DetermineFailureMessage(licenseInfo2, currentVersion);
                }
                else
                {
                    message2 = DetermineExpireMessage(licenseInfo2);
                }

                // An empty message means nothing needs showing, and the saved last message is
                // cleared. Otherwise the show date is stamped first, and DetermineExpireMessage
                // reads that stamp for its five-day interval next time.
                if (!String.IsNullOrEmpty(message2))
                {
                    SYMENIALicenseInfoStore.SetLastMessageShownDate();

                    logger.LogMessage(message2);

                    currentExpirationDate = licenseInfo2.ExpireDate;
                    // Counted from midnight today, so an expiry at 00:00 ten days ahead gives 10,
                    // and an expiry already passed gives a negative number.
                    var daysToExpiration = (int)currentExpirationDate.Subtract(DateTime.Now.Date).TotalDays;

                    logger.ShowLicenseFailureMessage(message2, licenseInfo2.LicenseType, daysToExpiration);
                }
                else
                {
                    SYMENIALicenseInfoStore.ClearLastMessageShown();
                }


                return hasValidLicense;
            }
            catch (Exception ex)
            {
                logger.LogException(ex);

                return false;
            }
        }

        /// <summary>
        /// The check log lines are written only when the process was started with a "/Log"
        /// argument, matched exactly and case-sensitively.
        /// </summary>
        private static void SaveLicenseLog(ILicenseFailureLogger logger, List<string> licenseMessages)
        {
            if (Environment.GetCommandLineArgs().Contains("/Log"))
            {
                licenseMessages.ForEach(s => logger.LogMessage(s));
            }
        }

        /// <summary>
        /// Returns the first reason that matches, in this order: activation version mismatch,
        /// expiry (trial or full), a previously shown message, no activation version, and otherwise
        /// deactivated. The result is saved as the last message shown, so later calls reuse it
        /// through the third check.
        /// </summary>
        private static string DetermineFailureMessage(SVSXLicenseInfo licenseInfo, string currentVersion)
        {
            string message = string.Empty;

            if (licenseInfo.ActivationKeyVerison != currentVersion && !String.IsNullOrEmpty(licenseInfo.ActivationKeyVerison))
            {
                message = Resources.License_IneligibleForVersion;
            }
            else
            if (licenseInfo.ExpireDate < DateTime.Now && licenseInfo.ExpireDate != DateTime.MinValue)
            {
                // This trial test is case-sensitive, unlike DetermineExpireMessage, which
                // lowercases the type first.
                if (licenseInfo.LicenseType == "trial")
                {
                    message = Resources.License_TrialExpired;
                }
                else
                {
                    message = Resources.License_Expired;
                }
            }
            else
            if (!string.IsNullOrEmpty(licenseInfo.LastMessageShown))
            {
                message = licenseInfo.LastMessageShown;
            }
            else
            if (String.IsNullOrEmpty(licenseInfo.ActivationKeyVerison))
            {
                message = Resources.License_NoLicenseInfo;
            }
            else
            {
                message = Resources.License_Deactivated;
            }

            SYMENIALicenseInfoStore.SaveLastMessageShown(message);

            return message;
        }

        /// <summary>
        /// Returns a warning when the expiry falls within 45 days of today, at most once every five
        /// days except on the expiry day itself; an empty string means no warning.
        /// </summary>
        private static string DetermineExpireMessage(SVSXLicenseInfo licenseInfo)
        {
            if (licenseInfo.LicenseType.ToLower() == "trial")
            {
                var checkDate = DateTime.Today.AddDays(45);

                if (licenseInfo.ExpireDate < checkDate)
                {
                    // 5 days to let the user ignore
                    var interval = (int)DateTime.Now.Subtract(licenseInfo.LastMessageShownDate).TotalDays;
                    // Counts whole days since the last warning: a warning 6.5 days ago gives 6,
                    // which passes, while 4.9 days gives 4, which waits unless the license expires
                    // today.
                    if (interval >= 5 || licenseInfo.ExpireDate.Date == DateTime.Today)
                    {
                        // The trial branch sets no lower bound on the expiry, so a date already
                        // passed still yields a message, with a zero or negative count.
                        var daysToExpiration = (int)licenseInfo.ExpireDate.Subtract(DateTime.Today).TotalDays;
                        return string.Format(Resources.License_TrialExpireSoon, daysToExpiration);
                    }
                }
            }
            else
            {
                // A full license that has already expired gets no warning here.
                if (licenseInfo.ExpireDate >= DateTime.Today)
                {
                    var checkDate = DateTime.Today.AddDays(45);

                    if (licenseInfo.ExpireDate < checkDate)
                    {
                        int interval = (int)(DateTime.Now.Subtract(licenseInfo.LastMessageShownDate)).TotalDays;
                        if (interval >= 5 || licenseInfo.ExpireDate.Date == DateTime.Today)
                        {
                            // On the expiry day the day-of rule passes, but if a warning was
                            // already stamped earlier today, the interval is 0 and the warning is
                            // not repeated.
                            if (interval != 0)
                            {
                                // Measured from the current time rather than midnight, so an
                                // expiry 10 days ahead at 00:00 checked at noon gives 9.
                                var daysToExpiration = (int)licenseInfo.ExpireDate.Subtract(DateTime.Now).TotalDays;
                                return string.Format(Resources.License_FullExpireSoon, daysToExpiration);
                            }
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Opens a product subkey beneath a fixed subkey of HKLM\SOFTWARE. The parent subkey is
        /// created when missing, but the product key is created only when writable is true. The
        /// caller owns and disposes the returned key, and any failure surfaces as the license
        /// exception with its cause attached.
        /// </summary>
        internal static RegistryKey OpenProductKey(string productName, bool writable)
        {
            try
            {
                RegistryKey productKey = null;

                using (var regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE", writable))
                using (RegistryKey hedgehogKey = regKey.OpenSubKey(@"SollaRo", writable) ?? regKey.CreateSubKey(@"SollaRo"))
                {
                    productKey = hedgehogKey.OpenSubKey(productName, writable) ?? (writable ? hedgehogKey.CreateSubKey(productName) : null);
                }
                if (productKey != null)
                    return productKey;

                // This is thrown inside the try, so the catch below wraps it again with this
                // exception as the inner one.
                throw new HedgehogLicenseException("Can't find product key");
            }
            catch (Exception ex)
            {
                throw new HedgehogLicenseException("Can't find product key", ex);
            }
        }

        /// <summary>
        /// A read-only lookup that returns null instead of throwing when either subkey is missing
        /// or any error occurs.
        /// </summary>
        internal static RegistryKey OpenLegacyProductKey(string productName)
        {
            try
            {
                using (var regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE"))
                    using (RegistryKey hedgehogKey = regKey.OpenSubKey(@"SollaRo"))
                    {
                        if (hedgehogKey == null)
                            return null;

                        RegistryKey productKey = hedgehogKey.OpenSubKey(productName);
                        return productKey;
                    }
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static string GetProductName()
        {
            // Indexing [0] throws when the executing assembly carries no such attribute; the null
            // handling covers only a result of some other type.
            var pi = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(HedgehogDevProductAttribute), false)[0] as HedgehogDevProductAttribute;
            var productName = pi?.ProductName;

            return productName;
        }

        #endregion

        /// <summary>
        /// True only when the stored accepted version equals the current file version, so each new
        /// build version asks again; a missing value reads as null and fails the match.
        /// </summary>
        internal static bool AcceptedLicenseAgreement()
        {
            using (var key = SYMENIALicenseInfoStore.OpenUserProductKey(SYMENIALicenseSupport.GetProductName(), false))
            {
            var agreementVersion = key.GetValue(ACCEPT_LICENSE_AGREEMENT) as string;
                var currentVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                return agreementVersion == currentVersion;
            }
        }

        internal static bool ShowLicenseAgreement(IVSIXService service)
        {
            // The agreement text is an RTF file expected beside the executing assembly.
            var licenseAgreementFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "LicenseAgreement.rtf");
            if (!File.Exists(licenseAgreementFile))
            {
                service.OkMessageBox("Could not find license agreement file");
                return false;
            }

            var licenseAgreementContent = File.ReadAllText(licenseAgreementFile);
            var licenseAgreement = AutoPropertyProxy.Allocate<LicenseAgreementViewModel>(o =>
            {
                o.LicenseAgreement = licenseAgreementContent;
                o.AcceptedLicenseAgreement = false;
            });

            var dialogWindow = new LicenseAgreement
            {
                DataContext = licenseAgreement,
            };

            // A dialog result of 1 stores or deletes the acceptance; any other result leaves the
            // registry untouched and returns false.
            if (service.ShowDialog(dialogWindow, false) == 1)
            {
                using (var key = SYMENIALicenseInfoStore.OpenUserProductKey(SYMENIALicenseSupport.GetProductName(), true))
                {
                    if (licenseAgreement.AcceptedLicenseAgreement)
                    {
                        var currentVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                        key.SetValue(ACCEPT_LICENSE_AGREEMENT, currentVersion);
                    }
                    else
                    {
                        // Declining clears any earlier acceptance, so AcceptedLicenseAgreement
                        // reports false afterwards.
                        key.DeleteValue(ACCEPT_LICENSE_AGREEMENT);
                    }

                    return licenseAgreement.AcceptedLicenseAgreement;
                }
            }
            return false;
        }
    }
}
