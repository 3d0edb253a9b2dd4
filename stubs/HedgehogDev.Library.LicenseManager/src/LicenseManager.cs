// Stand-in for the licence library's HedgehogDev.Library.LicenseManager types the extension calls: the key provider,
// the product attribute, the licence exception, the stored licence info and its store. No licence is ever stored
// here: the info is always empty, so every check reports "no licence".
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace HedgehogDev.Library.LicenseManager
{
    public interface ILicenseKeyProvider
    {
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class HedgehogDevProductAttribute : Attribute
    {
        public HedgehogDevProductAttribute(string productName)
        {
            ProductName = productName;
        }

        public string ProductName { get; }
    }

    public class HedgehogLicenseException : Exception
    {
        public HedgehogLicenseException(string message) : base(message)
        {
        }

        public HedgehogLicenseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class SVSXLicenseInfo
    {
        public string ActivationKeyVerison { get; set; }

        public DateTime ExpireDate { get; set; } = DateTime.MinValue;

        public string LicenseType { get; set; } = string.Empty;

        public string LastMessageShown { get; set; }

        public DateTime LastMessageShownDate { get; set; } = DateTime.MinValue;

        public override string ToString() =>
            $"Version={ActivationKeyVerison}; Type={LicenseType}; Expires={ExpireDate:yyyy-MM-dd}; LastMessage={LastMessageShown}";
    }

    public class SYMENIALicenseInfoStore
    {
        private static readonly SVSXLicenseInfo _info = new SVSXLicenseInfo();
        private readonly List<string> _log = new List<string>();

        public SYMENIALicenseInfoStore(ILicenseKeyProvider licenseKeyProvider)
        {
            KeyProvider = licenseKeyProvider;
            Version = typeof(SYMENIALicenseInfoStore).Assembly.GetName().Version.ToString(2);
        }

        public ILicenseKeyProvider KeyProvider { get; }

        public string Version { get; }

        /// <summary>Always empty: this stand-in stores no key.</summary>
        public string LicenseKey => string.Empty;

        public List<string> GetLicenseCheckLog() => _log;

        internal void Log(string message) => _log.Add($"{DateTime.Now:s} {message}");

        /// <summary>There is never an activation; the text says so.</summary>
        public object LoadActivation() => "No activation stored";

        public static SVSXLicenseInfo GetLicenseInfo() => _info;

        public static bool CheckLicenseType(SVSXLicenseInfo info) =>
            info != null && !string.IsNullOrEmpty(info.ActivationKeyVerison) && info.ExpireDate >= DateTime.Today;

        public static void SetLastMessageShownDate() => _info.LastMessageShownDate = DateTime.Now;

        public static void ClearLastMessageShown() => _info.LastMessageShown = null;

        public static void SaveLastMessageShown(string message) => _info.LastMessageShown = message;

        public static RegistryKey OpenUserProductKey(string productName, bool writable)
        {
            var path = @"Software\SollaRo\" + productName;
            var key = writable ? Registry.CurrentUser.CreateSubKey(path) : Registry.CurrentUser.OpenSubKey(path);
            return key ?? throw new HedgehogLicenseException("Can't find product key");
        }
    }
}
