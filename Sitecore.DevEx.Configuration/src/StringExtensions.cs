/*
 * Parses a string such as "a=1;b=2" into a dictionary. A null string gives an empty dictionary,
 * and empty segments, such as one after a trailing ";", are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sitecore.DevEx.Configuration
{
    internal static class StringExtensions
    {
        public static IDictionary<string, string> ToDictionary(this string str)
        {
            if (str == null)
            {
                return new Dictionary<string, string>();
            }
            return str.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(keyVal =>
                {
                    // Each segment needs an "=", so "a=1;b" fails on "b". Only the first two parts
                    // of a split segment are kept, and a repeated key makes ToDictionary throw.
                    if (keyVal.IndexOf('=') < 0)
                    {
                        throw new InvalidOperationException("Expected string value " + keyVal + " to be a =-delimited key-value pair.");
                    }

                    return keyVal.Split('=');
                })
                .ToDictionary(key => key[0], val => val[1]);
        }
    }
}
