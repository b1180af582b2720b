/*
 * Wraps another Encoding and passes every byte and character conversion straight to it, so text
 * encodes and decodes exactly as the wrapped encoding would. The one thing it changes is
 * GetPreamble, chosen by a flag fixed at construction: either the wrapped encoding's preamble or
 * ProtocolConstants2.EmptyBytes. This lets a caller decide whether writers that ask the encoding
 * for a preamble get the inner one.
 */
using System.Text;

namespace EltaFen
{   
    internal sealed class EncodingWrapper : Encoding
    {
        private Encoding encoding;
        private bool emitPreamble;

        public EncodingWrapper(Encoding encoding, bool shouldDetect)
        {
            this.encoding = encoding;
            // The shouldDetect argument alone decides which preamble GetPreamble returns.
            emitPreamble = shouldDetect;
        }

        /// <summary>
        /// This internal form passes false, so the preamble comes from
        /// ProtocolConstants2.EmptyBytes.
        /// </summary>
        internal EncodingWrapper(Encoding encoding) : this(encoding, false)
        {
        }

        public override byte[] GetPreamble()
        {
            if (emitPreamble)
            {
                return encoding.GetPreamble();
            }
            return ProtocolConstants2.EmptyBytes;
        }

        /// <summary>
        /// Arguments go to the wrapped encoding unchanged, so its range checks and exceptions apply
        /// as they are.
        /// </summary>
        public override int GetByteCount(char[] chars, int index, int count)
        {
            return encoding.GetByteCount(chars, index, count);
        }

        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            return encoding.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
        }

        public override int GetCharCount(byte[] bytes, int index, int count)
        {
            return encoding.GetCharCount(bytes, index, count);
        }

        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
        {
            return encoding.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
        }

        public override int GetMaxByteCount(int charCount)
        {
            return encoding.GetMaxByteCount(charCount);
        }

        public override int GetMaxCharCount(int byteCount)
        {
            return encoding.GetMaxCharCount(byteCount);
        }
    }
}
