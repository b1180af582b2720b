using System;

namespace App.Data.Sql {

    ///////////////////////////////////////////////////////////////////////////
    // Static class encapsulating domain conversions (utility methods).
    ///////////////////////////////////////////////////////////////////////////

    internal class Conversions {

        // Returns true if string is null or has zero length.

        public static bool IsEmpty(string s) {
            bool n = s == null || s.Length <= 0;
            return n;
        }

        // Convert string value to double (returns the default if empty).

        public static double ParseDoubleOrDefault(string s, double defaultValue) {
            // Null or "" returns the default without parsing. Any other text that does not parse,
            // including whitespace only, throws.
            if (Conversions.IsEmpty(s)) {
                return defaultValue;
            }
            double value;
            // This TryParse overload uses the current culture, so whether "1,5" or "1.5" parses
            // depends on the thread culture.
            if (double.TryParse(s, out value) == false) {
                throw new Exception("Error parsing double value [" + s + "].");
            }
            return value;
        }

        // Convert value to string (return empty string if null).

        public static string ToText(object s) {
            // Null becomes "" rather than the text "null".
            if (s == null) {
                return "";
            }
            return s.ToString();
        }
    }
}
