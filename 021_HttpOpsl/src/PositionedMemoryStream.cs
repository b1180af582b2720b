/*
 * Implements reading and writing a long through a byte array using the little-endian helpers, so
 * the least significant byte comes first.
 */
namespace HttpOpsl {
    internal sealed class PositionedMemoryStream : PositionedStream {
        public override void Write(long a, byte[] c, int d, int e) {
            CertificateCodec.WriteLongLittleEndian(a, c, d, e);
        }

        public override long Read(byte[] a, int c, int d) {
            var e = CertificateCodec.ReadLongLittleEndian(a, c, d);
            return e;
        }
    }
}
