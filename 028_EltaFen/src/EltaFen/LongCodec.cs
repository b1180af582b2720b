namespace EltaFen
{
    /// <summary>
    /// Converts 64-bit values to and from byte buffers.
    /// </summary>
    internal sealed class LongCodec : Int64Converter
    {
        /// <summary>
        /// Writes the value into the buffer.
        /// </summary>
        /// <param name="value">The value to write.</param>
        /// <param name="buffer">The target buffer.</param>
        /// <param name="offset">The start position in the buffer.</param>
        /// <param name="length">The number of bytes to write.</param>
        public override void WriteInt64(long value, byte[] buffer, int offset, int length)
        {
            // The value is written little-endian, but ReadInt64 reads big-endian, so a value
            // written here and read back with the same offset and length is not guaranteed to
            // round-trip.
            CertificateCodec.PutLittleEndian(value, buffer, offset, length);
        }

        /// <summary>
        /// Reads a value from the buffer.
        /// </summary>
        /// <param name="buffer">The source buffer.</param>
        /// <param name="offset">The start position in the buffer.</param>
        /// <param name="length">The number of bytes to read.</param>
        public override long ReadInt64(byte[] buffer, int offset, int length)
        {
            // Reads the bytes as an unsigned big-endian number ending at the given range.
            return CertificateCodec.ReadUnsignedBigEndianEnd(buffer, offset, length);
        }
    }
}
