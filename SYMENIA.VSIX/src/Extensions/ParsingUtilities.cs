/*
 * Rewrites a source identifier path with backslashes in place of forward slashes, then upper-cases
 * it using invariant culture rules.
 */
using System;

namespace SYMENIA.VSIX.Extensions
{
    internal static class ParsingUtilities
    {
        public static string NormalizeSourceIdentifierPath(this string sourceIdentifier)
        {
            return sourceIdentifier.Replace("/", "\\").ToUpperInvariant();
        }
    }
}
