using System.IO;
using System.Security.Cryptography;

namespace SmtpOpsu
{
	/// <summary>
	/// Writes to another stream through a buffer.
	/// </summary>
	internal sealed class BufferedWriteStream : StreamWrapper2
	{
		internal BufferedWriteStream(Stream inner) : base(new BufferedStream(inner))
		{
		}

		internal static void W(Stream stream, byte value, char guard1, int guard2)
		{
			stream.WriteByte(value);
		}

		internal static void WriteByteTo<T0>(T0 stream, byte value, char guard1, int guard2) where T0 : Stream
		{
			stream.WriteByte(value);
		}

		internal static void K<T0>(T0 random, byte[] data, char guard1, char guard2) where T0 : RandomNumberGenerator
		{
			random.GetBytes(data);
		}
	}
}
