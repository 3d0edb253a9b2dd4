/*
 * Holds a single static, shared string value under a constant-style name.
 */
namespace SYMENIA.VSIX.Serivces
{
    internal class ServiceConstants
    {
        internal static string SYMENIAHttpClientName = "Sitecore.SYMENIA";
    }
}
