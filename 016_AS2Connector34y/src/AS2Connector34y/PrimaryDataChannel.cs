/*
 * Implements the channel contract by passing each call unchanged to CertificateCodec's big-endian
 * helpers, adding no state or checks of its own.
 */
namespace AS2Connector34y
{
    internal sealed class PrimaryDataChannel : AS2Connector34y.DataChannelBase
    {
        public override void WriteChunk(long a, byte[] b, int d, int e)
        {
            CertificateCodec.WriteBigEndian(a, b, d, e);
        }

        public override long ReadChunk(byte[] a, int b, int d)
        {
            long num = CertificateCodec.ReadUnsignedBigEndian(a, b, d);
            return num;
        }
    }
}
