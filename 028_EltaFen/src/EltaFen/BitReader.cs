/*
 * Reads a byte array as a stream of bits, least significant bit first, for the Huffman and
 * stored-data decoders. Unread bytes run from state.Start up to end. Bytes already taken from the
 * buffer sit in the accumulator state.Length, with bitCount valid bits. PeekBits refills the
 * accumulator two bytes at a time and DropBits consumes what was peeked. SetInput and CopyBytes
 * move any odd byte into the accumulator, so an even number of unread bytes is left and refills
 * normally find pairs. GetBitCount, AlignToByte, GetRemainingBytes and CopyBytes let callers
 * switch to byte-wise copying.
 */
using System.Net;

namespace EltaFen
{
	internal sealed class BitReader
	{
		/// <summary>
		/// Returns the low count bits without consuming them, or -1 when the buffer cannot supply
		/// them. count must not exceed bitCount plus 16. Example: with 3 bits held and count 9, two
		/// bytes are shifted in above those 3 bits, bitCount becomes 19 and the low 9 bits are
		/// returned.
		/// </summary>
		public int PeekBits(int count)
		{
			bool enough = this.bitCount >= count;
			int result;
			if (enough)
			{
				result = (this.state.Length & (1 << count) - 1);
			}
			else
			{
				bool exhausted = this.state.Start == this.end;
				if (exhausted)
				{
					result = -1;
				}
				else
				{
					bool oneLeft = this.state.Start == this.end - 1;
					if (oneLeft)
					{
						// A single last byte is taken only if it completes the request, so a
						// failed peek leaves the input untouched.
						bool tooFew = this.bitCount + 8 < count;
						if (tooFew)
						{
							result = -1;
						}
						else
						{
							this.state.Length |= (this.buffer[this.state.Start++] & 255) << this.bitCount;
							this.bitCount += 8;
							result = (this.state.Length & (1 << count) - 1);
						}
					}
					else
					{
						// The two bytes are combined low byte first and placed above the bits
						// already held.
						this.state.Length |= ((this.buffer[this.state.Start++] & 255) | (this.buffer[this.state.Start++] & 255) << 8) << this.bitCount;
						this.bitCount += 16;
						result = (this.state.Length & (1 << count) - 1);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// There is no check here: count must not exceed the bits that PeekBits has made available.
		/// </summary>
		public void DropBits(int count)
		{
			this.state.Length = this.state.Length >> count;
			this.bitCount -= count;
		}

		public int ReadBits(int count)
		{
			int value = this.PeekBits(count);
			bool missing = value == -1;
			if (missing)
			{
				// Code 130 marks a shortage of input; CharAccessor catches it and waits for more
				// data.
				throw new ArchiveException(130, "Out of input");
			}
			this.DropBits(count);
			return value;
		}

		/// <summary>
		/// Returns -1 and consumes nothing when the bits are not available.
		/// </summary>
		public int TryReadBits(int count)
		{
			int value = this.PeekBits(count);
			bool found = value != -1;
			if (found)
			{
				this.DropBits(count);
			}
			return value;
		}

		public int GetBitCount()
		{
			int result = this.bitCount;
			return result;
		}

		/// <summary>
		/// Counts unread buffer bytes plus whole bytes still held in the accumulator; for example,
		/// 10 unread bytes and 19 held bits give 12.
		/// </summary>
		public int GetRemainingBytes()
		{
			int result = this.end - this.state.Start + (this.bitCount >> 3);
			return result;
		}

		/// <summary>
		/// Discards the partial byte: masking with 65528 clears the low three bits of bitCount, so
		/// with 13 bits held it shifts right by 5 and leaves 8.
		/// </summary>
		public void AlignToByte()
		{
			this.state.Length = this.state.Length >> (this.bitCount & 7);
			this.bitCount &= 65528;
		}

		public bool IsAtEnd()
		{
			bool result = this.state.Start == this.end;
			return result;
		}

		/// <summary>
		/// Returns CredentialCache.DefaultCredentials only when code XOR key equals 63; every other
		/// pair yields null.
		/// </summary>
		internal static ICredentials GetCredentials(int code, short key)
		{
			ICredentials result;
			switch ((code ^ key) - 63)
			{
			case 0:
				result = CredentialCache.DefaultCredentials;
				break;
			default:
				result = null;
				break;
			}
			return result;
		}

		/// <summary>
		/// Copies up to length bytes into output and returns the count, which is lower when input
		/// runs short. It assumes byte alignment, such as after AlignToByte: whole bytes still in
		/// the accumulator come out first, then the rest comes straight from the buffer.
		/// </summary>
		public int CopyBytes(byte[] output, int offset, int length)
		{
			int copied = 0;
			while (this.bitCount > 0 && length > 0)
			{
				output[offset++] = (byte)this.state.Length;
				this.state.Length = this.state.Length >> 8;
				this.bitCount -= 8;
				length--;
				copied++;
			}
			bool done = length == 0;
			int result;
			if (done)
			{
				result = copied;
			}
			else
			{
				// Reaching here with length left means the accumulator is empty, because the loop
				// only stops early when bitCount drops to zero.
				int available = this.end - this.state.Start;
				bool tooLong = length > available;
				if (tooLong)
				{
					length = available;
				}
				ArrayCopier.w(this.buffer, this.state.Start, output, offset, length);
				this.state.Start = this.state.Start + length;
				// If an odd number of unread bytes remains, one moves into the empty accumulator,
				// which keeps the even remainder that PeekBits relies on.
				bool odd = (this.state.Start - this.end & 1) != 0;
				if (odd)
				{
					this.state.Length = ((int)this.buffer[this.state.Start++] & 255);
					this.bitCount = 8;
				}
				result = copied + length;
			}
			return result;
		}

		public BitReader()
		{
			this.state.Start = 0;
			this.end = 0;
			this.state.Length = 0;
			this.bitCount = 0;
		}

		public void Reset()
		{
			this.state.Start = 0;
			this.end = 0;
			this.bitCount = 0;
			this.state.Length = 0;
		}

		/// <summary>
		/// Unread bytes from the previous buffer are kept in front of the new input by merging both
		/// into a fresh array.
		/// </summary>
		public void SetInput(byte[] input, int offset, int length)
		{
			bool pending = this.state.Start < this.end;
			if (pending)
			{
				byte[] merged = new byte[length + this.end - this.state.Start];
				ArrayCopier.w(this.buffer, this.state.Start, merged, 0, this.end - this.state.Start);
				ArrayCopier.w(input, offset, merged, this.end - this.state.Start, length);
				offset = 0;
				length = merged.Length;
				input = merged;
			}
			int limit = offset + length;
			// offset > limit catches a negative length.
			bool outOfRange = offset < 0 || limit > input.Length || offset > limit;
			if (outOfRange)
			{
				throw new ArchiveException(199, "Argument out of range");
			}
			// An odd length moves its first byte into the accumulator so the buffer keeps an even
			// count; for example, 5 bytes leave 4 unread and 8 more held bits.
			bool odd = (length & 1) != 0;
			if (odd)
			{
				this.state.Length = this.state.Length | ((int)input[offset++] & 255) << this.bitCount;
				this.bitCount += 8;
			}
			// The array is referenced, not copied, so the caller must leave it unchanged while it
			// is being read.
			this.buffer = input;
			this.state.Start = offset;
			this.end = limit;
		}

		private byte[] buffer;

		/// <summary>
		/// Exclusive end of the readable region of buffer.
		/// </summary>
		private int end;

		private int bitCount;

		/// <summary>
		/// Start is the next unread buffer index, and Length is reused as the bit accumulator.
		/// </summary>
		private BufferedWriter.BufferState state;
	}
}
