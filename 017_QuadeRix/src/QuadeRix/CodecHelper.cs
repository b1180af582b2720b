/*
 * Static pass-throughs that turn text into bytes and back in a named charset through
 * EncodingHelper, plus the ProbeResult field holder.
 */
using System.Runtime.InteropServices;

namespace QuadeRix {

    internal sealed class CodecHelper {

        public static byte[] GetBytes(string text, string charset) {
            return EncodingHelper.EncodeWithCharset(text, charset);
        }

        public static string GetString(byte[] data, string charset) {
            return EncodingHelper.DecodeWithCharset(data, charset);
        }

        public CodecHelper() {
        }

        /// <summary>
        /// Auto layout lets the runtime reorder the fields, so this struct cannot be marshalled to
        /// native code.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct ProbeResult {
            internal int Index;
            internal string Label;
            internal int Count;
            internal ByteBuffer5 Info;
        }

    }

}
