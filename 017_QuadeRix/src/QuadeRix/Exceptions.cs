/*
 * Declares three sealed exception types that derive from ConnectionException and pass a code, a
 * message and an optional inner exception straight to the base constructors; the write type also
 * has a helper that closes a writer conditionally.
 */
using System;

namespace QuadeRix {
    internal sealed class FetchException : ConnectionException {
        internal FetchException (int code, String message) : base (code, message) {}
        internal FetchException (Exception inner, int code, String message) : base (inner, code, message) {}
    }

    internal sealed class WriteException : ConnectionException {
        internal WriteException (int code, String message) : base (code, message) {}
        internal WriteException (Exception inner, int code, String message) : base (inner, code, message) {}

        internal static void CloseWriter<T0> (T0 writer, char key, short check) where T0 : System.IO.TextWriter {
            // The writer is closed only when check XOR key equals 59. For example, key 'A' (65)
            // with check 122 gives 59, so it closes; any other pairing leaves it open.
            if (((check ^ key) - 59) == 0) {
                writer.Close ();
            }
        }
    }

    internal sealed class ParseException : ConnectionException {
        internal ParseException (int code, String message) : base (code, message) {}
        internal ParseException (Exception inner, int code, String message) : base (inner, code, message) {}
    }
}
