/*
 * Holds a length, three byte-array buffers and a nested uint-array holder, plus a helper that
 * turns a Unicode code point into a string.
 */
namespace ZipOpsc
{
    internal sealed class VersionFormatter
    {
        public int length;
        public byte[] buffer = null;
        public byte[] checksum = null;
        public byte[] tag = null;
        public VersionFormatter() {}
        internal static string CodePointToString(int codePoint, short key, int salt)
        {
            // The conversion happens only when salt XOR key is 17; otherwise the helper returns
            // null.
            if ((salt ^ key) - 17 == 0)
            {
                return char.ConvertFromUtf32(codePoint);
            }
            return null;
        }
        internal sealed class WordBuffer
        {
            internal uint[] values;
            internal WordBuffer() {}
        }
    }
}
