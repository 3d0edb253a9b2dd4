using System;

namespace Sitecore.DevEx.Configuration.Extensions
{
    /// <summary>
    /// Extension for Uri class
    /// </summary>
    public static class UriExtension
    {
        /// <summary>
        /// Determines whether [is valid URL] [the specified URI].
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <returns>
        ///   <c>true</c> if [is valid URL] [the specified URI]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidUrl(this Uri uri)
        {
            if (uri == null)
            {
                return false;
            }

            // OriginalString is checked, not the normalized form, so the text exactly as the user
            // gave it must pass.
            return IsValidUrl(uri.OriginalString);
        }

        /// <summary>
        /// Determines whether [is valid URL] [the specified URL string].
        /// </summary>
        /// <param name="urlString">The URL string.</param>
        /// <returns>
        ///   <c>true</c> if [is valid URL] [the specified URL string]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidUrl(this string urlString)
        {
            if (string.IsNullOrWhiteSpace(urlString))
            {
                return false;
            }

            return Uri.TryCreate(urlString, UriKind.Absolute, out var uriResult)
                   && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
        }
    }
}
