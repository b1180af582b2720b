using System;

namespace ZipOpsc
{
	/// <summary>
	/// The Inflater's input: the compressed bytes handed in by O, read as bits from the lowest bit
	/// of each byte up, as Deflate packs them. F peeks at bits and v drops them, so a decoder can
	/// wait for more input and resume; each returns -1 when too few bits are buffered.
	/// </summary>
	internal sealed class ConstantTableI
	{
		private byte[] window;
		private int start;
		private int end;
		private uint buffer;
		private int bitsInBuffer;

		/// <summary>Hands in the next block of input. The block before must have been used up.</summary>
		public void SetInput(byte[] data, int offset, int count)
		{
			if (start < end)
			{
				throw new InvalidOperationException("Old input was not completely processed.");
			}
			window = data;
			start = offset;
			end = offset + count;
		}

		/// <summary>Peeks at the next count bits (at most 16), or -1 when fewer are buffered.</summary>
		public int PeekBits(int count)
		{
			while (bitsInBuffer < count)
			{
				if (start == end)
				{
					return -1;
				}
				buffer |= (uint)window[start++] << bitsInBuffer;
				bitsInBuffer += 8;
			}
			return (int)(buffer & ((1u << count) - 1));
		}

		public void SkipBits(int count)
		{
			buffer >>= count;
			bitsInBuffer -= count;
		}

		public int GetBits(int count)
		{
			int value = PeekBits(count);
			if (value >= 0)
			{
				SkipBits(count);
			}
			return value;
		}

		/// <summary>The bits still to read, buffered or not.</summary>
		internal int AvailableBits()
		{
			return bitsInBuffer + ((end - start) << 3);
		}

		/// <summary>The whole bytes still to read.</summary>
		public int AvailableBytes()
		{
			return end - start + (bitsInBuffer >> 3);
		}

		/// <summary>Drops the bits up to the next byte boundary.</summary>
		public void SkipToByteBoundary()
		{
			SkipBits(bitsInBuffer & 7);
		}

		/// <summary>Copies up to count whole bytes (the input must be on a byte boundary) and returns how many.</summary>
		public int CopyTo(byte[] output, int offset, int count)
		{
			int copied = 0;
			while (bitsInBuffer > 0 && count > 0)
			{
				output[offset++] = (byte)buffer;
				SkipBits(8);
				count--;
				copied++;
			}
			int fromWindow = Math.Min(count, end - start);
			Array.Copy(window ?? new byte[0], start, output, offset, fromWindow);
			start += fromWindow;
			return copied + fromWindow;
		}

		/// <summary>Whether all input handed in has been taken into the bit buffer.</summary>
		public bool AllInputBuffered()
		{
			return start == end;
		}
	}
}
