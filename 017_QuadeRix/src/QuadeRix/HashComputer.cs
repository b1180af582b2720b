using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>
	/// Hash calls of the crypto code: the hash of a whole buffer. The last two arguments are not used.
	/// An instance is the pushback input of GzipInputStream: bytes handed back by o are read again
	/// before those of the wrapped stream.
	/// </summary>
	internal class HashComputer : InputStream
	{
		private InputStream source;
		private byte[] pushed;
		private int pushedStart;

		public HashComputer(InputStream source, int size)
		{
			this.source = source;
			pushed = new byte[size];
			pushedStart = size;
		}

		/// <summary>Hands bytes back; they are read next, in the same order.</summary>
		public void o(byte[] data, int offset, int length)
		{
			if (length > pushedStart)
			{
				throw new System.IO.IOException("Push back buffer is full.");
			}
			pushedStart -= length;
			System.Array.Copy(data, offset, pushed, pushedStart, length);
		}

		public override int ReadByte()
		{
			return pushedStart < pushed.Length ? pushed[pushedStart++] : source.ReadByte();
		}

		public override int Read(byte[] buffer, int offset, int length)
		{
			int count = System.Math.Min(length, pushed.Length - pushedStart);
			System.Array.Copy(pushed, pushedStart, buffer, offset, count);
			pushedStart += count;
			if (count < length)
			{
				int read = source.Read(buffer, offset + count, length - count);
				if (read > 0)
				{
					count += read;
				}
			}
			return count == 0 && length > 0 ? -1 : count;
		}

		public override int Available()
		{
			return pushed.Length - pushedStart + source.Available();
		}

		public override void Close()
		{
			source.Close();
		}

		internal static byte[] C<T0>(T0 algorithm, byte[] data, int check1, int check2)
		{
			return ((HashAlgorithm)(object)algorithm).ComputeHash(data);
		}

		internal static byte[] Compute<T0>(T0 algorithm, byte[] data, int check1, int check2)
		{
			return C(algorithm, data, check1, check2);
		}

		internal static byte[] ComputeHash<T0>(T0 algorithm, byte[] data, int check1, int check2)
		{
			return C(algorithm, data, check1, check2);
		}
	}
}
