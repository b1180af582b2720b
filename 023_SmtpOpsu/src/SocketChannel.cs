/*
 * Implements the channel encoding through CertificateCodec, writing with WriteLittleEndian and
 * reading with ReadLongFromEnd over the same buffer, offset and length.
 */
namespace SmtpOpsu
{
    sealed class SocketChannel : ByteChannel
    {
        public override void Write(long value, byte[] buffer, int offset, int length)
        {
            CertificateCodec.WriteLittleEndian(value, buffer, offset, length);
        }

        public override long Read(byte[] buffer, int offset, int length)
        {
            long ret = CertificateCodec.ReadLongFromEnd(buffer, offset, length);
            return ret;
        }
    }
}
