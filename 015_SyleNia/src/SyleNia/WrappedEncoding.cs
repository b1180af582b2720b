/*
 * Wraps another Encoding so a caller controls whether its byte order mark is written. All byte and
 * char counting and conversion goes to the stored encoding through helper calls. GetPreamble
 * returns the stored encoding's preamble only when emitPreamble was true, and
 * PlatformInfo.EmptyBytes otherwise, so a StreamWriter, which writes GetPreamble bytes at the
 * start of a stream, writes no mark by default.
 */
using System;
using System.Text;

namespace SyleNia
{
    sealed class WrappedEncoding : System.Text.Encoding
    {
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct SessionState
        {
            internal XmlAttribute Source;
            internal StringBuilderWrapper Destination;
            internal StringBuilderWrapper Buffer;
            internal string Title;
            internal string Key;
            internal bool IsConnected;
            internal bool IsSecure;
            internal bool IsPending;
            internal XmlAttribute Target;
            internal string Tag;
            internal bool IsRunning;
            internal bool IsValid;
            internal IPathOperations Session;
            internal bool IsDisposed;
            internal string Label;
        }

        private BufferedWriter.EncodingOptions options = new BufferedWriter.EncodingOptions();

        /// <summary>
        /// The encoding is kept in options and used by every conversion override; emitPreamble only
        /// affects GetPreamble.
        /// </summary>
        public WrappedEncoding(System.Text.Encoding encoding, bool emitPreamble)
        {
            options.TextEncoding = null;
            options.Enabled = false;
            options.TextEncoding = encoding;
            options.Enabled = emitPreamble;
        }

        /// <summary>
        /// Shorthand that leaves the preamble off.
        /// </summary>
        internal WrappedEncoding(System.Text.Encoding encoding) : this(encoding, false)
        {
        }

        static WrappedEncoding()
        {
            AsnResolverElement.RegisterResolver();
        }

        public override byte[] GetPreamble()
        {
            if (options.Enabled)
            {
                return options.TextEncoding.GetPreamble();
            }

            // Returned in place of the wrapped encoding's byte order mark, so writers emit nothing
            // before the text.
            return PlatformInfo.EmptyBytes;
        }

        public override int GetByteCount(char[] chars, int index, int count)
        {
            return Pkcs12KeyStore.GetEncodedByteCount<System.Text.Encoding>(options.TextEncoding, chars, index, count, 107, 89);
        }

        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            return MiscHelpers.EncodeBytes<System.Text.Encoding>(options.TextEncoding, chars, charIndex, charCount, bytes, byteIndex, '͕', 818);
        }

        public override int GetCharCount(byte[] bytes, int index, int count)
        {
            return RecordEntry.CountChars<System.Text.Encoding>(options.TextEncoding, bytes, index, count, 224, 201);
        }

        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
        {
            return Rc4Stubs.DecodeChars<System.Text.Encoding>(options.TextEncoding, bytes, byteIndex, byteCount, chars, charIndex, 876, 818);
        }

        public override int GetMaxByteCount(int charCount)
        {
            return ConversionHelper.GetMaxByteLength<System.Text.Encoding>(options.TextEncoding, charCount, 1003, 970);
        }

        public override int GetMaxCharCount(int byteCount)
        {
            return HashComputer.GetMaxCharCountFor<System.Text.Encoding>(options.TextEncoding, byteCount, 84, '\0');
        }

        internal static System.Text.Encoding GetDefaultEncoding(char key1, short key2)
        {
            // Encoding.UTF8 reports the UTF-8 byte order mark as its preamble; wrap it with
            // emitPreamble false to suppress it.
            return Encoding.UTF8;
        }
    }
}
