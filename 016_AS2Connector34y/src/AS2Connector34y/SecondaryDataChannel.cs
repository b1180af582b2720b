/*
 * Mirrors PrimaryDataChannel but forwards each call to CertificateCodec's little-endian helpers,
 * so the helpers called are the only difference between the two channels.
 */
namespace AS2Connector34y
{
    internal sealed class SecondaryDataChannel : AS2Connector34y.DataChannelBase
    {
        public override void WriteChunk(long a, byte[] b, int d, int e)
        {
            CertificateCodec.WriteLittleEndian(a, b, d, e);
        }

        public override long ReadChunk(byte[] a, int b, int d)
        {
            long num = CertificateCodec.ReadUnsignedLittleEndian(a, b, d);
            return num;
        }
    }
}
