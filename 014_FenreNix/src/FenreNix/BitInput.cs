using System;

namespace FenreNix
{
	/// <summary>
	/// The input of the inflaters: bytes handed in by e, read as bits from the lowest bit up.
	/// t(n) looks at the next n bits (-1 while fewer are there), l(n) drops them, F(n) takes
	/// them; t() drops the bits up to the next byte; g() counts the whole bytes left, K copies
	/// them out, N() tells that all input is used.
	/// </summary>
	internal sealed class BitInput
	{
		private byte[] window;
		private int start;
		private int end;
		private uint buffer;
		private int bitCount;

		public int t(int count) {
			while (bitCount < count) {
				if (start == end) return -1;
				buffer |= (uint) (window[start++] & 0xFF) << bitCount;
				bitCount += 8;
			}
			return (int) (buffer & ((1u << count) - 1));
		}

		public void l(int count) {
			buffer >>= count;
			bitCount -= count;
		}

		public int F(int count) {
			int bits = t(count);
			if (bits >= 0) l(count);
			return bits;
		}

		public int AvailableBits() {
			return bitCount;
		}

		public int g() {
			return end - start + (bitCount >> 3);
		}

		public void t() {
			buffer >>= bitCount & 7;
			bitCount &= ~7;
		}

		public bool N() {
			return start == end;
		}

		/// <summary>
		/// Copies whole bytes, first those still held as bits; call t() before.
		/// </summary>
		public int K(byte[] output, int offset, int length) {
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

		public void e(byte[] input, int offset, int length) {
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
