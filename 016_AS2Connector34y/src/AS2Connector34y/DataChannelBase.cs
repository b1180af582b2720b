/*
 * Abstract contract: write a long into a byte array, read one back.
 */
namespace AS2Connector34y
{
    internal abstract class DataChannelBase
    {
        public abstract void WriteChunk(long a, byte[] b, int d, int e);

        public abstract long ReadChunk(byte[] a, int b, int d);
    }
}
