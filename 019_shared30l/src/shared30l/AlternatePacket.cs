namespace shared30l
{
	/*************************************************************************/

	/// <summary>
	///  A packet that stores numbers in little-endian byte order.
	/// </summary>
	internal sealed class AlternatePacket : Packet
	{

		/// <summary>Creates a new, empty AlternatePacket.
		/// </summary>
		internal AlternatePacket()
		{
		}

		/// <summary>
		/// Create and populate a new AlternatePacket with data.
		/// </summary>
		/// <param name="buffer">
		/// Data with which to initialize the buffer.
		/// </param>
		/// <param name="offset">
		/// Offset into 'buffer' at which to start.
		/// </param>
		/// <param name="length">
		/// Number of bytes to copy from 'buffer'.
		/// </param>
		/// <remarks>
		/// The entire buffer is considered valid, and is available for
		/// reading.
		/// </remarks>
		internal AlternatePacket(byte[] buffer, int offset, int length) : this()
		{
			// The base constructor has already set the little-endian codec by this point, through
			// the overridden CreateCodec.
			SetSegment(buffer, offset, length);
		}

		internal AlternatePacket(byte[] buffer) : this(buffer, 0, buffer.Length)
		{
        }

        /// <summary>
        /// Unlike Packet(int), DataLength is not reset, so all size zero bytes count as readable
        /// data.
        /// </summary>
        internal AlternatePacket(int size) : this(new byte[size])
		{				
        }

		/// <summary>
		/// Returns a little-endian codec.
		/// </summary>
		protected internal override Int64Codec CreateCodec()
		{
			// Every read and write of 2, 3, 4 and 8 bytes in this packet goes through this codec,
			// so they are all little-endian.
			Int64Codec codec = new LittleEndianCodec();
			return codec;
		}
    }
}
