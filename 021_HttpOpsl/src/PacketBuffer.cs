namespace HttpOpsl
{
	/// <summary>
	/// The byte packet the key decoders, HTTP/2 frames and TLS handshake read and write: 014's
	/// FenreNix.PacketBuffer under this part's name.
	/// </summary>
	internal class PacketBuffer : FenreNix.PacketBuffer
	{
		internal PacketBuffer()
		{
		}

		internal PacketBuffer(byte[] data) : base(data)
		{
		}

		internal PacketBuffer(byte[] data, int offset, int count) : base(data, offset, count)
		{
		}

		internal PacketBuffer(int capacity) : base(capacity)
		{
		}

		// the names this part's callers write
		public void SetData(byte[] data) { SetBuffer(data); }
		public void WriteBytes(byte[] data) { AppendBytes(data); }
		public void WriteRange(byte[] data, int offset, int count) { AppendRange(data, offset, count); }
		public void WriteByte(byte value) { AppendByte(value); }
		public void WriteIntAsByte(int value) { WriteByteValue(value); }
		public void WriteInt24(int value) { WriteUInt24(value); }
		public void WriteInt24At(int index, int value) { PutInt24At(index, value); }
		public byte PeekByte(int index) { return GetByte(index); }
		public int GetRemaining() { return Length - Position; }
		public byte[] ReadBytesChecked(int count) { return ReadBytes(count); }
		public byte[] ReadBlock() { return ReadLengthPrefixedBytes(); }
		public string ReadString() { return ReadLengthPrefixedString(); }
		public byte[] ReadBitPadded() { return ReadBitFieldBytes(); }

		/// <summary>Whether text holds part.</summary>
		internal static bool ContainsText<T0, T1>(T0 text, T1 part, int key1, char key2) where T0 : class where T1 : class
		{
			return ((string)(object)text).Contains((string)(object)part);
		}
	}
}

namespace HttpOpsl
{
	/// <summary>
	/// The packet buffer the TLS extensions and the SSPI token blobs are built in (same byte order
	/// as PacketBuffer).
	/// </summary>
	internal sealed class FastPacketBuffer : PacketBuffer
	{
		/// <summary>The encoding (UTF-8) Core.Hash reads the text in.</summary>
		internal static System.Text.Encoding GetEncoding(char key1, int key2)
		{
			return System.Text.Encoding.UTF8;
		}

		internal FastPacketBuffer()
		{
		}

		/// <summary>The key words of a block cipher.</summary>
		internal sealed class WordTable
		{
			internal uint[] Words;
		}
	}
}
