/*
 * Exposes a byte array, or a slice given by offset and count, as a stream adapter.
 */
#define TRIAL
#define STANDARD
using System.IO;

namespace HttpOpsl {
    sealed class BytesStream : StreamAdapter {
        internal BytesStream(byte[] c) : base(new MemoryStream(c)) {
        }

        internal BytesStream(byte[] c, int d, int e) : base(new MemoryStream(c, d, e)) {
        }
    }
}
