using System;

namespace QuadeRix
{
	/// <summary>
	/// The bit input of the inflaters (DecoderBase in CompressionStreams.cs): bytes handed in by
	/// q(bytes, offset, length), read as bits from the lowest bit up. q(n) looks at the next n
	/// bits (-1 while fewer are there), U(n) drops them, D(n) takes them (error 130, more input
	/// needed, while fewer are there); j() drops the bits up to the next byte; E() counts the
	/// whole bytes left, I copies them out, q() tells that all input is used.
	/// </summary>
	internal sealed class CertificateSettings
	{
		private byte[] window;
		private int start;
		private int end;
		private uint buffer;
		private int bitCount;

		public int q(int count)
		{
			while (bitCount < count)
			{
				if (start == end) return -1;
				buffer |= (uint)(window[start++] & 0xFF) << bitCount;
				bitCount += 8;
			}
			return (int)(buffer & ((1u << count) - 1));
		}

		public void U(int count)
		{
			buffer >>= count;
			bitCount -= count;
		}

		public int D(int count)
		{
			int bits = q(count);
			if (bits < 0) throw new ProtocolException(130, "Needs input.");
			U(count);
			return bits;
		}

		internal int AvailableBits()
		{
			return bitCount;
		}

		public int E()
		{
			return end - start + (bitCount >> 3);
		}

		public void j()
		{
			buffer >>= bitCount & 7;
			bitCount &= ~7;
		}

		public bool q()
		{
			return start == end;
		}

		/// <summary>
		/// Copies whole bytes, first those still held as bits; call j() before.
		/// </summary>
		public int I(byte[] output, int offset, int length)
		{
			int count = 0;
			while (bitCount > 0 && length > 0)
			{
				output[offset++] = (byte)buffer;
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

		public void q(byte[] input, int offset, int length)
		{
			if (start < end) throw new InvalidOperationException("Old input was not completely processed.");
			window = input;
			start = offset;
			end = offset + length;
		}
	}
}
