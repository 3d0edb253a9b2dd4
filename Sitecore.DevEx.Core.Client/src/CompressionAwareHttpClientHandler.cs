/*
 * Configures an HttpClientHandler that decompresses gzip and deflate responses, returns redirects
 * to the caller instead of following them, and keeps no cookie container.
 */
using System.Net;
using System.Net.Http;

namespace Sitecore.DevEx
{
    public class CompressionAwareHttpClientHandler : HttpClientHandler
    {
        public CompressionAwareHttpClientHandler()
        {
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            AllowAutoRedirect = false;
            UseCookies = false;
        }
    }
}
