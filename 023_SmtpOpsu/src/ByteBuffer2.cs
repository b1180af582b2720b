/*
 * Collects bytes in an array that grows as needed. AppendByte writes at the position held in the
 * shared decode state's Depth field, and grows the array first when it is full. ToArray copies out
 * only the bytes written so far, so the spare room at the end is never returned.
 */
namespace SmtpOpsu
{
	public class ByteBuffer2
	{

		public static byte[] Empty = new byte[]{ };
		private static byte LeadByteMask = 192;
		private static byte[] LeadBytePrefixes = new byte[]{ 192, 224, 240, 248, 252 };
		private byte[] buffer;

		private int capacity;
		private DsaEncodedKey.DecodeState state;

		public ByteBuffer2()
		{
			this.state = new DsaEncodedKey.DecodeState();
			this.state.Tag = "utf-8";
			this.state.IsTagged = false;
			this.buffer = new byte[256];
			this.capacity = -1;
		}

		public ByteBuffer2(int a)
		{
			this.state = new DsaEncodedKey.DecodeState();
			this.state.Tag = "utf-8";
			this.state.IsTagged = false;
			this.buffer = new byte[a];
			this.capacity = a;
		}

		public ByteBuffer2 AppendByte(byte a)
		{
			this.EnsureCapacity(1);
			// Depth is both the next write index and the count of bytes written, so it must
			// advance after each store.
			this.buffer[this.state.Depth++] = a;
			return this;
		}

		/// <summary>
		/// Grows only when Depth plus the requested count exceeds the array, adding a quarter on
		/// top. For example, Depth 256 in a 256-byte array needs 257 bytes and gets a new array of
		/// 257 + 64 = 321, with the first 256 bytes copied over.
		/// </summary>
		private void EnsureCapacity(int a)
		{
			int b = this.state.Depth + a;
			if (this.buffer.Length < b)
			{
				byte[] c;
				c = new byte[b + b / 4];
				NativeHelpers.CopyArray(this.buffer, 0, c, 0, this.state.Depth);
				this.buffer = c;
				if (this.state.IsTagged)
				{
					CloneableHashtable.CollectGarbage('\u014F', 372);
				}
			}
		}

		public byte[] ToArray()
		{
			byte[] a;
			// The result is sized to Depth rather than to the array, so an empty buffer yields a
			// zero-length array.
			a = new byte[this.state.Depth];
			NativeHelpers.CopyArray(this.buffer, 0, a, 0, this.state.Depth);
			return a;
		}
	}

}
