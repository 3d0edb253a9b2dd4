/*
 * Supplies one static string used as the name of an HTTP client.
 */
namespace SYMENIA.VSIX.Services
{
    class ServiceConstants
    {
        internal static string SYMENIAHttpClientName = "Sitecore.SYMENIA";
    }
}
