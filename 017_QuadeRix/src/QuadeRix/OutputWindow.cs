using System;

namespace QuadeRix
{
	/// <summary>
	/// The output window of the inflaters (DecoderBase in CompressionStreams.cs): S writes a literal,
	/// H(length, distance) repeats a match from distance bytes back, y(input, length) copies a
	/// stored block; H() is the free space, q() the bytes not yet read out, and q(output, offset,
	/// length) reads them out in order.
	/// </summary>
	internal sealed class OutputWindow
	{
		private byte[] window;
		private int mask;
		private int end;
		private int filled;

		public OutputWindow(int size)
		{
			window = new byte[size];
			mask = size - 1;
		}

		public void S(int value)
		{
			if (filled++ == window.Length) throw new InvalidOperationException("Window full.");
			window[end++] = (byte)value;
			end &= mask;
		}

		public void H(int length, int distance)
		{
			if ((filled += length) > window.Length) throw new InvalidOperationException("Window full.");
			int from = (end - distance) & mask;
			while (length-- > 0)
			{
				window[end++] = window[from++];
				end &= mask;
				from &= mask;
			}
		}

		public int y(CertificateSettings input, int length)
		{
			length = Math.Min(Math.Min(length, window.Length - filled), input.E());
			int tail = window.Length - end;
			int copied;
			if (length > tail)
			{
				copied = input.I(window, end, tail);
				if (copied == tail) copied += input.I(window, 0, length - tail);
			}
			else
			{
				copied = input.I(window, end, length);
			}
			end = (end + copied) & mask;
			filled += copied;
			return copied;
		}

		public int H()
		{
			return window.Length - filled;
		}

		public int q()
		{
			return filled;
		}

		public int q(byte[] output, int offset, int length)
		{
			int copyEnd = end;
			if (length > filled)
			{
				length = filled;
			}
			else
			{
				copyEnd = (end - filled + length) & mask;
			}
			int copied = length;
			int tail = length - copyEnd;
			if (tail > 0)
			{
				Array.Copy(window, window.Length - tail, output, offset, tail);
				offset += tail;
				length = copyEnd;
			}
			Array.Copy(window, copyEnd - length, output, offset, length);
			filled -= copied;
			return copied;
		}
	}
}
