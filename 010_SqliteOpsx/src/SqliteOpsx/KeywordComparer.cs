using System;

namespace SqliteOpsx
{
    /// <summary>
    /// Compares keywords and names without regard to case, and cuts pieces out of statement text.
    /// </summary>
    internal static class KeywordComparer
    {
        public static bool EqualsIgnoreCase(object first, string second)
        {
            return first != null && string.Equals(first.ToString(), second, StringComparison.OrdinalIgnoreCase);
        }

        public static bool Matches(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }

        public static string Substring(string text, int startIndex)
        {
            return text.Substring(startIndex);
        }

        public static string Substring(string text, int startIndex, int endIndex)
        {
            return text.Substring(startIndex, endIndex - startIndex);
        }
    }
}
