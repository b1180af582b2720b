/*
 * Adds length, byte-copy and reset helpers over the adapter's underlying stream, plus a static
 * pointer-equality test.
 */
#define TRIAL
#define STANDARD
using System;

namespace HttpOpsl {
    sealed class StreamBuffer : StreamAdapter {
        public long GetStreamLength() {
            var Functions_n = WindowUpdateFrame.ComputeStreamLength(stream, 316, 291);
            return Functions_n;
        }

        public byte[] ToByteArray() {
            var Nql_ka = ToArray();
            return (byte[])Nql_ka;
        }

        public void Reset() {
            ExceptionHelper.P(stream, 0L, 511, 'Ǒ');
            // Truncating to zero empties the stream; the call before it passes offset 0 on the
            // same stream.
            stream.SetLength(0);
        }

        internal static bool AreHandlesEqual(IntPtr a, IntPtr b, char d, char e) {
            // Compares the pointers directly; the two char arguments are unused.
            return a == b;
        }
    }
}
