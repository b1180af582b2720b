namespace QuadeRix
{
    /// <remarks>
    /// Utilities to convert a string to bytes or vice versa.
    /// </remarks>
    internal sealed class CertificateLoader
    {
        /// <summary>
        /// Convert a string to bytes using the default encoding.
        /// </summary>
        /// <param name="str">A source string.</param>
        /// <returns>An array of bytes.</returns>
        public static byte[] GetBytes(string str)
        {
            // A null encoding sends EncodeWith to the default encoding.
            return TextCodec.EncodeWith(str, (string) null);
        }

        /// <summary>
        /// Convert a string to bytes using the given encoding.
        /// </summary>
        /// <param name="str">A source string.</param>
        /// <param name="encoding">An encoding string.</param>
        /// <returns>Encoded bytes.</returns>
        public static byte[] GetBytesWith(string str, string encoding)
        {
            return TextCodec.EncodeWith(str, encoding);
        }

        /// <summary>
        /// Convert bytes to a string.
        /// </summary>
        /// <param name="bytes">A byte array.</param>
        /// <param name="decoding">An encoding string.</param>
        /// <returns>A string.</returns>
        public static string GetStringWith(byte[] bytes, string decoding)
        {
            return TextCodec.DecodeWith(bytes, decoding);
        }

        /// <summary>
        /// Holds the state of one line-splitting pass: the text, the current position, the
        /// collected parts and whether the pass is done.
        /// </summary>
        internal sealed class LineState
        {
            internal string Text;
            internal int Position;
            internal int Length;
            internal UntypedList Parts;
            internal bool Done;
            internal int Count;
        }
    }
}
