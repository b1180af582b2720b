/*
 * Holds a shared character array and a flag check that always returns false.
 */
namespace shared30f {
    internal static class Helper {
        internal static char[] Chars;
        public static bool IsEnabled() {
            bool asFirredHoteness = false;
            return asFirredHoteness;
        }
    }
}
