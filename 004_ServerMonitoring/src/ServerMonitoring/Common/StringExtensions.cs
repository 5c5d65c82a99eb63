using System;
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace ServerMonitoring.Common
{
    /// <summary>Extension methods for strings.</summary>
    public static class StringExtensions
    {
        /// <summary>Remove text to the right of the substring.</summary>
        /// <param name="input">This parameter is the string that's being extended.</param>
        /// <param name="suffix">The substring is removed from everything to the right of the suffix.</param>
        /// <param name="comparison">Whether the comparison mus match casing.</param>
        /// <returns>String with substrings removed, or the original string if the suffix was not found.</returns>
        public static string TrimEnd(this string input, string suffix, StringComparison comparison = StringComparison.OrdinalIgnoreCase)
        {
            // A null or empty input or suffix returns the input unchanged.
            if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(suffix))
            {
                return input;
            }

            if (input.EndsWith(suffix, comparison))
            {
                // Removes only one trailing occurrence. For example, "report.txt.txt" with ".txt"
                // gives "report.txt", and under the default case-insensitive comparison "FILE.TXT"
                // with ".txt" gives "FILE".
                return input.Substring(0, input.Length - suffix.Length);
            }

            return input;
        }
    }
}
