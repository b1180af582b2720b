using System;

namespace ZipOpsc
{

	// BYTES        HIGHER ORDER         LOWER
	//         <-----------            --------
	// 3 | 2 | 1 | 0 | 3 | 2 | 1 | 0 | 3 | 2 | 1 | 0
	//              |requestedBits|		|leftoverBits|
	//


	/// <summary>
	/// Reads variable-width codes from a buffered input stream.
	/// 
	/// Bits are read from right to left, from the lowest byte to the highest byte.
	/// </summary>
	internal sealed class BitReader
	{
		// buffer
		internal byte[] Buffer = new byte[65536]; // stores what has been read from the source

		internal int BitPosition = 0; // marks the current bit index of the buffer

		internal int BufferEnd = 0; // How much of stream has been read. Also, where to start reading next

		/// <summary>
		/// Creates a new <see cref="BitReader"/> instance.
		/// </summary>
		public BitReader()
		{
		}


		/**
		* Moves the remaining data to the start of the buffer.
		*/
		public void DiscardConsumedBytes()
		{

			// Only whole consumed bytes are shifted out; the bit offset within the current byte is
			// kept.
			int lb = BitPosition / 8;	// get the number of bytes to remove from front of stream

			BufferEnd -= lb;			// remove the bytes from the front of the stream

			// copy the last few bytes from the stream to 
			// back to the start (to the index where we've already read through)
			ZipUtilities.CopyBlock(Buffer, lb, Buffer, 0, BufferEnd);

			BitPosition %= 8;			// set to how many bits left over
		}


		public bool HasEnoughBits(int codeBits)
		{
			// Because << binds more loosely than - and %, this evaluates (BufferEnd - BufferEnd %
			// codeBits) << 3, a bit count rounded down to whole code groups.
			int c = BufferEnd - BufferEnd % codeBits << 3;
			bool d = BitPosition >= c;
			return d;
		}


		/**
		 * Read in more data from the source into our buffer.
		 */
		public int ReadInput(ReadStream input)
		{
			this.DiscardConsumedBytes(); // move to the front of the buffer

			// read up to the end of the buffer
			int count = input.Read(Buffer, BufferEnd, (Buffer.Length) - BufferEnd - 1);

			if (count <= 0)
			{	// Bytes result from the last read
				return count;	
			}

			BufferEnd += count;

			return count;
		}


		/**
		 * Count available bits in the buffer.
		 * @return The number of available bits
		 */
		public int AvailableBits()
		{
			int lb = BufferEnd - BitPosition / 8;		// how many bytes left to read in buffer
			int mb = lb * 8 - BitPosition % 8;	// how many bits left to read in buffer
			return mb;
		}


		/**
		 * Read bits count bits from the buffer at the cursor position.
		 * @param count The number of bits to read, at most 16.
		 *
		 * @return The value of the bits
		 */
		public int ReadCode(int count)
		{
			int bufferLocation = BitPosition / 8;
			// The code is assembled from three bytes, least significant first, then shifted by the
			// bit offset and masked to count bits. This fits codes up to 16 bits at any offset.
			int value = ((Buffer[bufferLocation]) & 0xFF
				| ((Buffer[bufferLocation + 1]) & 0xFF) << 8
				| ((Buffer[bufferLocation + 2]) & 0xFF) << 16) >> BitPosition % 8 & (int)~(-1 << count);
			BitPosition += count;
			return value;
		}


		/**
		 * Advances the cursor to the next boundary of count bytes' worth of bits.
		 * @param count the current code size in bits
		 */
		public void AlignToCodeSize(int count)
		{
			int numberOfBits = count * 8;

			// This rounds up to a multiple of count*8 bits. For example, with count 9 and
			// BitPosition 100, the result is 144.
			BitPosition = BitPosition - 1 + numberOfBits - (BitPosition - 1 + numberOfBits) % numberOfBits;

		}
	}
}
