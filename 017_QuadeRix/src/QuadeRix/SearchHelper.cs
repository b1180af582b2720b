/*
 * Holds an Enabled flag, false by default, and FindIndex, a string IndexOf from startIndex that
 * ignores key and check.
 */
namespace QuadeRix {

    using System;

    internal sealed class SearchHelper {

        public bool Enabled;

        public SearchHelper() {
            Enabled = false;
        }

        internal static int FindIndex<T0>(T0 text, char value, int startIndex, int key, short check)
            where T0: class {
            return ((string)(object)text).IndexOf(value, startIndex);
        }
    }
}
