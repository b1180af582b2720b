using System;

namespace FenreNix
{
	/// <summary>
	/// The input of the inflaters: bytes handed in by SetInput, read as bits from the lowest bit up.
	/// PeekBits(n) looks at the next n bits (-1 while fewer are there), DropBits(n) drops them, GetBits(n) takes
	/// them; SkipToByteBoundary() drops the bits up to the next byte; AvailableBytes() counts the whole bytes left, CopyBytes copies
	/// them out, IsNeedingInput() tells that all input is used.
	/// </summary>
	internal sealed class BitInput
	{
		private byte[] window;
		private int start;
		private int end;
		private uint buffer;
		private int bitCount;

		public int PeekBits(int count) {
			while (bitCount < count) {
				if (start == end) return -1;
				buffer |= (uint) (window[start++] & 0xFF) << bitCount;
				bitCount += 8;
			}
			return (int) (buffer & ((1u << count) - 1));
		}

		public void DropBits(int count) {
			buffer >>= count;
			bitCount -= count;
		}

		public int GetBits(int count) {
			int bits = PeekBits(count);
			if (bits >= 0) DropBits(count);
			return bits;
		}

		public int AvailableBits() {
			return bitCount;
		}

		public int AvailableBytes() {
			return end - start + (bitCount >> 3);
		}

		public void SkipToByteBoundary() {
			buffer >>= bitCount & 7;
			bitCount &= ~7;
		}

		public bool IsNeedingInput() {
			return start == end;
		}

		/// <summary>
		/// Copies whole bytes, first those still held as bits; call SkipToByteBoundary() before.
		/// </summary>
		public int CopyBytes(byte[] output, int offset, int length) {
			int count = 0;
			while (bitCount > 0 && length > 0) {
				output[offset++] = (byte) buffer;
				buffer >>= 8;
				bitCount -= 8;
				length--;
				count++;
			}
			if (length == 0) return count;
			int available = Math.Min(end - start, length);
			Array.Copy(window, start, output, offset, available);
			start += available;
			return count + available;
		}

		public void SetInput(byte[] input, int offset, int length) {
			if (start < end) throw new InvalidOperationException("Old input was not completely processed.");
			window = input;
			start = offset;
			end = offset + length;
		}

		internal static int NextInt<T0>(T0 random, int minValue, int maxValue, int key1, char key2) where T0 : System.Random {
			return random.Next(minValue, maxValue);
		}

		internal static System.Text.StringBuilder a<T0, T1>(T1 builder, T0 text, int key1, int key2) where T0 : class where T1 : class {
			return ((System.Text.StringBuilder) (object) builder).Append((string) (object) text);
		}
	}
}
