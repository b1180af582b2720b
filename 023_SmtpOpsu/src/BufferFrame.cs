using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu
{
    /// <summary>
    /// Inherits encoding and data handling from KeyFrame and changes only the tag.
    /// </summary>
    internal sealed class BufferFrame : KeyFrame
    {
        public BufferFrame()
        {
            ExpectedTag = 22;
        }

        /// <summary>
        /// Callers must pass a string; the cast fails for any other class, and the index must be
        /// inside the string.
        /// </summary>
        internal static char ReadCharAt<T0>(T0 text, int index, short check1, short check2) where T0 : class
        {
            return ((string)(object)text)[index];
        }

        /// <summary>
        /// Uses as, so a non-byte-array result comes back as null rather than throwing.
        /// </summary>
        internal static byte[] GetBufferBytes(SecBuffer secBuffer, short check1, int check2)
        {
            return SSLSockFilter.GetBuffer(secBuffer) as byte[];
        }
    }
}
