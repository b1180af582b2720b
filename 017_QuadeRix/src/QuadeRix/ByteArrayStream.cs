/*
 * Exposes a byte array, or a slice of it, as a StreamWrapper backed by a MemoryStream.
 */
using System.IO;

namespace QuadeRix {

    internal sealed class ByteArrayStream : StreamWrapper {
        internal ByteArrayStream(byte[] data) : base((Stream)new MemoryStream(data)) {
        }

        internal ByteArrayStream(byte[] data, int offset, int count) : base((Stream)new MemoryStream(data, offset, count)) {
        }
    }
}
