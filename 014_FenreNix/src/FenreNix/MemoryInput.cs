using System;

namespace FenreNix
{
	/// <summary>
	/// A byte sink that reads a range of a byte array: the input of TextCodec's encoders when the
	/// data is held in memory.
	/// </summary>
	internal sealed class MemoryInput : ByteSink
	{
		private readonly byte[] data;

		private int position;

		private readonly int end;

		internal MemoryInput(byte[] data) : this(data, 0, data.Length)
		{
		}

		internal MemoryInput(byte[] data, int offset, int length)
		{
			this.data = data;
			position = offset;
			end = offset + length;
		}

		public override int ReadByte()
		{
			return position < end ? data[position++] : -1;
		}

		public override int Read(byte[] buffer, int offset, int length)
		{
			if (length == 0)
			{
				return 0;
			}
			int count = Math.Min(length, end - position);
			if (count <= 0)
			{
				return -1;
			}
			Array.Copy(data, position, buffer, offset, count);
			position += count;
			return count;
		}

		public override long Skip(long count)
		{
			long skipped = Math.Max(0L, Math.Min(count, end - position));
			position += (int)skipped;
			return skipped;
		}

		public override int Available()
		{
			return end - position;
		}

		public override void Close()
		{
		}

		internal static IConvertible K<T0>(T0 text, int key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToString();
		}

		/// <summary>
		/// The socket state of TcpConnection: the lookup tokens, the buffer sizes, the receive
		/// Ring with its read and scan positions, the side buffer, the counters and flags, and the
		/// callbacks of the pool threads.
		/// </summary>
		internal sealed class SocketState
		{
			internal object HostLookupToken;

			internal object LocalLookupToken;

			internal int ReceiveBufferSize;

			internal int SendBufferSize;

			internal bool Debug;

			internal byte[] Ring;

			internal int ReadIndex;

			internal int ScanIndex;

			internal int BytesSent;

			internal int ConnectionState;

			internal bool HandlerDetached;

			internal byte[] SideBuffer;

			internal bool h;

			internal System.Threading.WaitCallback HostResolvedCallback;

			internal System.Threading.WaitCallback WaitWritableCallback;

			internal System.Threading.WaitCallback ConnectedCallback;
		}
	}
}
