namespace ZipOpsc
{
	/// <summary>
	/// LZW compression and expansion in the Unix "compress" (.Z) format.
	/// </summary>
	internal sealed class LzwCodec
	{
		private static int[] hashKeys = new int[69019];
		private static int[] hashCodes = new int[69019];

		/// <summary>
		/// Compresses the input stream into the output stream.
		/// </summary>
		/// <param name="input"><see cref="ReadStream"/></param>
		/// <param name="output"><see cref="ReadStream"/></param>
		/// <param name="callbacks"><see cref="IExtractCallbacks"/></param>
		/// <param name="totalLength"><see cref="long"/></param>
		public static void Compress(ReadStream input, ReadStream output, IExtractCallbacks callbacks, long totalLength)
		{

			// The three header bytes are the two magic bytes followed by the flags byte that
			// Decompress parses: block mode bit set and a 16-bit maximum code size.
			output.WriteInt((int)'\x1f');
			output.WriteInt((int)'\x9d');
			output.WriteInt((int)'\x90');

			// Every slot must start as -1, because -1 marks an empty slot during probing and the
			// static table is reused across calls.
			for (int i = 0; i < hashKeys.Length; i++)
				hashKeys[i] = -1;

			int codeBits = 9;
			int codeLimit = 1 << codeBits;
			// Codes 0-255 are single bytes; 256 is skipped because block mode reserves it as the
			// clear code.
			int nextCode = 257;// next free entry

			bool blockmode = false;

			long charCount = 0;   // count of characters
			long bitBuffer = 0;   // pending output bits
			long shiftedCode = 0;   // code shifted into position
			int bitCount = 0;  // number of bits

			int hash;
			int hashIncrement;

			int next_free = 0;
			int foundChild = -1;
			int c_value;
			int child;

			while ((c_value = input.ReadByte()) != -1)	// read character to be compressed
			{
				c_value &= 0xff;

				charCount++;

				// The first byte only seeds the current prefix; nothing is emitted until a second
				// byte arrives.
				if (charCount == 1) {
					next_free = c_value;
					continue;
				}

				// When the code width reaches 16 the table is frozen and no new entries are added,
				// instead of emitting a clear code.
				if (!blockmode && (nextCode > codeLimit)) {	// table is full
					if (codeBits < 16) {
						// At 16 bits the limit is 65535, so the last code value is never assigned.
						if (++codeBits < 16)
							codeLimit = (1 << codeBits);
						else
							codeLimit = (1 << codeBits) - 1;
					}
					else blockmode = true;
				}


				// The slot index is at most 0xFFFF, which is below the table length, so the first
				// probe is always in range.
				hash = (c_value << 8) ^ next_free;		// xor hashing function
				// The key packs the next byte above the 16-bit prefix code, so it is unique per
				// prefix and byte pair.
				child = (c_value << 16) | next_free;
				foundChild = hashKeys[hash];

				if (foundChild != -1 && foundChild != child) {
					// Probing steps backwards by a fixed stride and wraps around, in the style of
					// the classic compress hash.
					hashIncrement = LzwCodec.hashKeys.Length - hash - 1;
					do {
						hash -= hashIncrement;
						if (hash < 0)
							hash += LzwCodec.hashKeys.Length;
						if ((foundChild = hashKeys[hash]) == child) break;
					}
					while (foundChild != -1);
				}

				if (foundChild == -1) {						// if data not found
					// output next_free using codeBits bits
					shiftedCode = ((long)next_free << bitCount);
					bitBuffer |= shiftedCode;
					bitCount += codeBits;
					// Up to 16 bits are appended to fewer than 33 pending bits, so the 64-bit
					// buffer never overflows. The low 32 bits are emitted as four little-endian
					// bytes.
					if (bitCount > 32)
					{
						byte[] block = LzwCodec.H(bitBuffer);
						if (callbacks != null)
						{
							int percentComplete = 0;
							if (totalLength != 0)
								percentComplete = (int)((100 * charCount) / totalLength);
							callbacks.ReportProgress(block, "", charCount, percentComplete);

						}
						output.WriteBytes(block, 0, block.Length);
						bitBuffer >>= 32;
						bitCount -= 32;
					}

					if (!blockmode) {
						// insert in table
						hashKeys[hash] = child;
						hashCodes[hash] = nextCode++;
					}

					next_free = c_value;
					}
				else
					next_free = hashCodes[hash]; // next_free points to current
			}

			// FLUSH REMAINING DATA
			if (charCount > 0)
			{
				shiftedCode = (((long)next_free) << bitCount);
				bitBuffer |= shiftedCode;
				bitCount += codeBits;
				if (bitCount > 32)
				{
					byte[] block = LzwCodec.H(bitBuffer);
					if (callbacks != null)
					{
						int percentComplete = 0;
						if (totalLength != 0)
							percentComplete = (int)((100 * charCount) / totalLength);
						callbacks.ReportProgress(block, "", charCount, percentComplete);
					}
					output.WriteBytes(block, 0, block.Length);
					bitBuffer >>= 32;
					bitCount -= 32;
				}

				// The leftover bits are flushed a byte at a time, rounding the final code up to a
				// whole byte. Empty input writes only the header.
				for (int ii = 0; ii < 4 && bitCount > 0; ii++)
				{
					byte outByte = (byte)(bitBuffer & 0xFF);
					if (callbacks != null)
					{
						int percentComplete = 0;
						if (totalLength != 0)
							percentComplete = (int)((100 * charCount) / totalLength);
						callbacks.ReportProgress(new byte[] { outByte }, "", charCount, percentComplete);
					}
					output.WriteInt((int)outByte);
					bitBuffer >>= 8;
					bitCount -= 8;
				}

			}
			
		}

		/// <summary>
		/// This returns the low 32 bits of a as four bytes, least significant first.
		/// </summary>
		private static byte[] H(long a)
		{
			byte[] block = new byte[4];
			for (int i = 0; i < 4; i++)
			{
				byte n = (byte)(a & 0xff);
				block[i] = n;
				a >>= 8;
			}
			return block;
		}

		/// <summary>
		/// Expands compressed data from the input stream into the output stream.
		/// </summary>
		/// <param name="input"><see cref="ReadStream"/></param>
		/// <param name="output"><see cref="ReadStream"/></param>
		/// <param name="callbacks"><see cref="IExtractCallbacks"/></param>
		/// <param name="totalLength"><see cref="long"/></param>
		public static void Decompress(ReadStream input, ReadStream output, IExtractCallbacks callbacks, long totalLength)
		{
			// This starts at 1 and is incremented per header byte, so the progress count runs
			// slightly ahead of the bytes actually consumed.
			long bytesRead = 1;

			/* Check the magic number */
			int i = input.ReadByte();
			if (i < 0)
			{
				throw new ZipException(102, "Unable to read magic number");
			}
			bytesRead++;

			int magic = (i & 0xff) << 8;

			i = input.ReadByte();
			if (i < 0)
			{
				throw new ZipException(102, "Unable to read magic number");
			}
			magic += i & 0xff;
			// 31 and 157 are the header bytes 0x1f 0x9d written by Compress.
			if (magic != ((31 << 8) + 157))
			{
				throw new ZipException(102, "Invalid input magic number.");
			}
			bytesRead++;


			// Read the maximum number of bits
			i = input.ReadByte();
			if (i < 0)
			{
				throw new ZipException(102, "Unable to read header");
			}
			bool blockMode = (i & 0x80) > 0; // block-compress?
			int maxBits = i & 0x1f;    // max # of bits/code

			if (maxBits > 16)
			{
				throw new ZipException(102, "Data compressed with " + maxBits + " but can only handle 16.");
			}
			else if ((i & 0x20) > 0)
			{
				throw new ZipException(102, "Header extension bit set");
			}
			else if ((i & 0x40) > 0)
			{
				throw new ZipException(102, "Header bit 6 set");
			}


			// initialize
			int startBits = 9;
			int bitsMask = 511;
			bool firstRead = true;
			byte[] oldStrings = null;
			// The table is sized for the largest code the header allows, for example 65536 entries
			// when maxBits is 16.
			byte[][] strings = new byte[1 << maxBits][];
			int free = blockMode ? 257 : 256;
			
			// Objects for reading
			BitReader bitin = new BitReader();
			
			// loop reads all characters from stream.
			while (firstRead || (bitin.AvailableBits() >= startBits))
			{

				/* Check if bits overflowed the buffer. */
				if (free > bitsMask && startBits < maxBits)
				{
					// Each width change skips to the next group boundary, matching the padding
					// that compress writes when the code width grows.
					bitin.AlignToCodeSize(startBits);
					bitin.DiscardConsumedBytes();
					startBits++;
					bitsMask = (1 + bitsMask) * 2 - 1;
				}

				/* Check if the function needs another block of data. */
				if (firstRead && bitin.HasEnoughBits (startBits))
				{
					int actualValue;
					if ((actualValue = bitin.ReadInput(input)) > 0)
						bytesRead += actualValue;

					firstRead = actualValue > 0;
				}

				/* Check if still more data, but not if we haven't pulled the first character from decompression yet. */
				if (firstRead || (bitin.AvailableBits() >= startBits))
				{
					int value = bitin.ReadCode(startBits);

					// Flush the string table if this is clearcode.
					if (blockMode && value == 256)
					{
						bitin.AlignToCodeSize(startBits);
						bitin.DiscardConsumedBytes();

						strings = new byte[1 << maxBits][];
						free = 257;
						startBits = 9;
						bitsMask = 511;
						oldStrings = null;
						continue;
					}


					// A code may refer only to an existing entry or to the next one to be added.
					if (value > free || (value > 255 && value >= strings.Length))
					{
						throw new ZipException(102, "Invalid code in compressed data.");
					}

					byte[] result;

					// If a <= 255 is the next input...write entry in table.
					if (value <= 255)
					{
						result = new byte[1];
						result[0] = (byte)value;
					}
					else if (strings[value] != null && strings[value].Length > 0)
					{
						result = strings[value];
					}
					else if (oldStrings is byte[] && value > 255 && (strings[value] == null || strings[value].Length == 0))
					{
						// The code is not yet defined; the previous string plus its own first byte
						// gives the entry about to be created.
						result = oldcat(oldStrings, oldStrings[0]);
					}
					else
					{
						result = new byte[1];
						result[0] = (byte)value;
					}


					// Output all the bytes of this entry
					if (callbacks != null)
					{
						int percentComplete = 0;
						if (totalLength != 0)
							percentComplete = (int)((100 * bytesRead) / totalLength);
						callbacks.ReportProgress(result, "", bytesRead, percentComplete);
					}
					if (output != null)
						output.Write(result);

					// Store the previous string in the string table
					if (oldStrings is byte[] && free < strings.Length)
					{
						strings[free++] = oldcat(oldStrings, result[0]);
					}

					// Store old string for next incremental
					oldStrings = result;

				}
			}
		}


		/**
		 * Returns a new array holding the given bytes followed by one more byte.
		 * @param bt string
		 * @param c byte to append
		 * @return byte[]
		 */
		private static byte[] oldcat(byte[] bt, byte c)
		{
			byte[] dest = new byte[bt.Length + 1];

			for (int ii = 0; ii < bt.Length; ii++)
			{
				dest[ii] = bt[ii];
			}

			dest[bt.Length] = c;
			return dest;
		}
	}
}
