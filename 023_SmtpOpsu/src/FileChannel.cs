/*
 * Implements the channel encoding by passing the same buffer, offset and length to
 * CertificateCodec.WriteBigEndian for writes and to CertificateCodec.ReadBigEndianLong for reads.
 */
namespace SmtpOpsu
{
    sealed class FileChannel : ByteChannel
    {
        public override void Write(long value, byte[] buffer, int offset, int length)
        {
            CertificateCodec.WriteBigEndian(value, buffer, offset, length);
        }

        public override long Read(byte[] buffer, int offset, int length)
        {
            long ret = CertificateCodec.ReadBigEndianLong(buffer, offset, length);
            return ret;
        }
    }
}
