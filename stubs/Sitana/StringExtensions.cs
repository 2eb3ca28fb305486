// Stand-in for the Sitana framework's string helpers that the project calls as extension methods.
using System.Collections.Generic;

namespace Sitana.Framework
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string text) => string.IsNullOrEmpty(text);

        public static bool IsNullOrWhiteSpace(this string text) => string.IsNullOrWhiteSpace(text);

        /// <summary>The text, or "" for null.</summary>
        public static string SafeString(this string text) => text ?? string.Empty;

        /// <summary>Splits after each separator, which stays at the end of its part: "a b" gives "a ", "b".</summary>
        public static string[] SplitAndKeep(this string text, char separator)
        {
            var parts = new List<string>();
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == separator)
                {
                    parts.Add(text.Substring(start, i + 1 - start));
                    start = i + 1;
                }
            }
            if (start < text.Length)
                parts.Add(text.Substring(start));
            return parts.ToArray();
        }

        /// <summary>The parts joined with the separator between them.</summary>
        public static string Merge(this IEnumerable<string> parts, string separator) => string.Join(separator, parts);

        /// <summary>count parts from start, joined with the separator between them.</summary>
        public static string Merge(this string[] parts, string separator, int start, int count) => string.Join(separator, parts, start, count);
    }
}
