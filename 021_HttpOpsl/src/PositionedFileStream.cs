/*
 * Implements reading and writing a long through a byte array using the big-endian helpers, so the
 * most significant byte comes first.
 */
namespace HttpOpsl {
    internal sealed class PositionedFileStream : PositionedStream {
        public override void Write(long a, byte[] c, int d, int e) {
            CertificateCodec.WriteLongBigEndian(a, c, d, e);
        }

        public override long Read(byte[] a, int c, int d) {
            var e = CertificateCodec.ReadLongBigEndian(a, c, d);
            return e;
        }
    }
}
