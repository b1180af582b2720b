namespace QuadeRix
{
    /// <summary>
    /// Reads the little-endian 32-bit values of CryptoAPI key blobs and key parameters.
    /// </summary>
    internal static class DataStreamWrapper
    {
        internal static int ReadInt32(byte[] value, int startIndex, int check1, int check2)
        {
            return System.BitConverter.ToInt32(value, startIndex);
        }
    }
}
