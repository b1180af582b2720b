using System;

namespace FenreNix
{
	/// <summary>
	/// The output window of the inflaters: WriteLiteral writes a literal, RepeatMatch repeats a match from distance
	/// bytes back, CopyStored(input, length) copies a stored block; FreeSpace() is the free space, PendingBytes() the bytes not
	/// yet read out, and ReadOut reads them out in order.
	/// </summary>
	internal sealed class SlidingWindow
	{
		private byte[] window;
		private int mask;
		private int end;
		private int filled;

		public SlidingWindow(int size) {
			window = new byte[size];
			mask = size - 1;
		}

		public void WriteLiteral(int value) {
			if (filled++ == window.Length) throw new InvalidOperationException("Window full.");
			window[end++] = (byte) value;
			end &= mask;
		}

		public void RepeatMatch(int length, int distance) {
			if ((filled += length) > window.Length) throw new InvalidOperationException("Window full.");
			int from = (end - distance) & mask;
			while (length-- > 0) {
				window[end++] = window[from++];
				end &= mask;
				from &= mask;
			}
		}

		public int CopyStored(BitInput input, int length) {
			length = Math.Min(Math.Min(length, window.Length - filled), input.AvailableBytes());
			int tail = window.Length - end;
			int copied;
			if (length > tail) {
				copied = input.CopyBytes(window, end, tail);
				if (copied == tail) copied += input.CopyBytes(window, 0, length - tail);
			} else {
				copied = input.CopyBytes(window, end, length);
			}
			end = (end + copied) & mask;
			filled += copied;
			return copied;
		}

		public int FreeSpace() {
			return window.Length - filled;
		}

		public int PendingBytes() {
			return filled;
		}

		public int ReadOut(byte[] output, int offset, int length) {
			int copyEnd = end;
			if (length > filled) {
				length = filled;
			} else {
				copyEnd = (end - filled + length) & mask;
			}
			int copied = length;
			int tail = length - copyEnd;
			if (tail > 0) {
				Array.Copy(window, window.Length - tail, output, offset, tail);
				offset += tail;
				length = copyEnd;
			}
			Array.Copy(window, copyEnd - length, output, offset, length);
			filled -= copied;
			return copied;
		}

		internal static System.Net.EndPoint GetRemoteEndPoint<T0>(T0 socket, int key1, char key2) where T0 : System.Net.Sockets.Socket {
			return socket.RemoteEndPoint;
		}
	}
}
